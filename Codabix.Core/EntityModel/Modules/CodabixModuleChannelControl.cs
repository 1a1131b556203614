using System;
using Codabix.Threading;
using Lorvirix;

namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents a control mechanism of a module channel.
	/// </summary>
	[CodabixEntity(Name = "Control", KeyType = CodabixEntityKeyType.Name, Description = "Provides module channel control mechanism.")]
	public class CodabixModuleChannelControl : CodabixEntityObject
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public CodabixModuleChannelControl()
		{
			Initialize();
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public CodabixModuleChannelControl(Guid identifier)
			: base(identifier)
		{
			Initialize();
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		protected CodabixModuleChannelControl(Schema.ICodabixEntityObjectSchema schema, Guid identifier)
			: base(schema, identifier)
		{
			Initialize();
		}

		#endregion
		#region Events

		/// <summary>
		/// Raised when the channel requests invoking.
		/// </summary>
		public event EventHandler<CodabixModuleChannelControlRequestEventArgs>? InvokeRequested;

		/// <summary>
		/// Raised when the sequence has changed.
		/// </summary>
		public event EventHandler? SequenceChanged;

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets if the channel shall be active.
		/// </summary>
		[CodabixEntity(Description = "Specifies if the channel shall be active.", DefaultValue = false)]
		[CodabixEntityBinding(CodabixEntityBindingMode.TwoWay)]
		public bool IsActive { get => GetValue<bool>(nameof(IsActive)); set => SetValue(nameof(IsActive), value); }

		/// <summary>
		/// Gets the sequence being performed.
		/// </summary>
		[CodabixEntity(Description = "Indicates the stage of the performing/performed action.", DefaultValue = CodabixModuleChannelControlSequence.Stopped)]
		[CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.WriteNodeValue)]
		[CodabixEntityBinding(CodabixEntityBindingMode.OneWayToNode)]
		public CodabixModuleChannelControlSequence Sequence { get => GetValue<CodabixModuleChannelControlSequence>(nameof(Sequence)); private set => SetValue(nameof(Sequence), value); }

		#endregion
		#region Methods

		/// <inheritdoc />
		public void ChangeSequence(CodabixModuleChannelControlSequence sequence)
		{
			try
			{
				Sequence = sequence;
			}
			catch (Exception ex) when (ex.CanCatch())
			{
			}
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return $"IsActive={IsActive.ToString()}, Sequence={Sequence.ToString()}";
		}

		/// <summary>
		/// Delegates the releasing of its resources to the specified disposing indication.
		/// </summary>
		/// <param name="disposing">A value which states whether the instance is disposing.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				if (GetMember(nameof(IsActive)) is ICodabixEntityValueMember isActiveMember)
				{
					isActiveMember.ValueChanged -= IsActiveMember_ValueChanged;
				}
			}
		}

		/// <summary>
		/// Ends the initialization of the instance.
		/// </summary>
		protected override void EndInitCore()
		{
			base.EndInitCore();
			CodabixModuleControl.ApplyKeepAliveState(this, OnKeepAliveChanged);
		}

		/// <summary>
		/// Raises the <see cref="InvokeRequested"/> event.
		/// </summary>
		/// <param name="e">A <see cref="CodabixModuleChannelControlRequestEventArgs"/> that contains the event data.</param>
		protected virtual void OnInvokeRequested(CodabixModuleChannelControlRequestEventArgs e)
		{
			InvokeRequested?.Invoke(this, e);
		}

		/// <summary>
		/// Raises the <see cref="SequenceChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnSequenceChanged(EventArgs e)
		{
			SequenceChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Invoked when the active state has changed.
		/// </summary>
		private void IsActiveMember_ValueChanged(ICodabixEntityValueMember sender, CodabixEntityValueMember.ValueChangedEventArgs e)
		{
			var isActive = (bool)e.NewValue;
			if (Binding.IsBound)
			{
				CodabixEntityTaskScheduler.Schedule(() =>
				{
					OnInvokeRequested(new(isActive));
				});
			}
		}

		/// <summary>
		/// Initializes the instance.
		/// </summary>
		private void Initialize()
		{
			Sequence = CodabixModuleChannelControlSequence.Stopped;
			if (GetMember(nameof(IsActive)) is ICodabixEntityValueMember isActiveMember)
			{
				isActiveMember.ValueChanged += IsActiveMember_ValueChanged;
			}
		}

		/// <summary>
		/// Invoked when keep alive value has changed.
		/// </summary>
		private void OnKeepAliveChanged(bool isKeepAlive)
		{
			CodabixEntityTaskScheduler.Schedule(() =>
			{
				OnInvokeRequested(new(isKeepAlive));
			});
		}

		#endregion
	}
}
