using Codabix.EntityModel;
using Codabix.Threading;
using System;
using System.Linq;
using Lorvirix;

namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents a control mechanism of a module.
	/// </summary>
	[CodabixEntity(Name = "Control", KeyType = CodabixEntityKeyType.Name, Description = "Provides module control mechanism.")]
	public class CodabixModuleControl : CodabixEntityObject
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public CodabixModuleControl()
		{
			Initialize();
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public CodabixModuleControl(Guid identifier)
			: base(identifier)
		{
			Initialize();
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		protected CodabixModuleControl(Schema.ICodabixEntityObjectSchema schema, Guid identifier)
			: base(schema, identifier)
		{
			Initialize();
		}

		#endregion
		#region Events

		/// <summary>
		/// Raised when the module requests invoking.
		/// </summary>
		public event EventHandler<CodabixModuleControlRequestEventArgs>? InvokeRequested;

		/// <summary>
		/// Raised when the sequence has changed.
		/// </summary>
		public event EventHandler? SequenceChanged;

		#endregion
		#region Properties

		/// <summary>
		/// Gets if the module shall be active.
		/// </summary>
		[CodabixEntity(Description = "Specifies if the module shall be active.", DefaultValue = true)]
		[CodabixEntityBinding(CodabixEntityBindingMode.TwoWay)]
		public bool IsActive { get => GetValue<bool>(nameof(IsActive), true); private set => SetValue(nameof(IsActive), value); }

		/// <summary>
		/// Gets the sequence being performed.
		/// </summary>
		[CodabixEntity(Description = "Indicates the stage of the performing/performed action.", DefaultValue = CodabixModuleControlSequence.Stopped)]
		[CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.WriteNodeValue)]
		[CodabixEntityBinding(CodabixEntityBindingMode.OneWayToNode)]
		public CodabixModuleControlSequence Sequence { get => GetValue<CodabixModuleControlSequence>(nameof(Sequence)); private set => SetValue(nameof(Sequence), value); }

		#endregion
		#region Methods

		/// <inheritdoc />
		public void ChangeSequence(CodabixModuleControlSequence sequence)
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
			return $"IsActive={IsActive}, Sequence={Sequence}";
		}

		/// <summary>
		/// Removes child nodes which belong to no member and applies a removed keep alive node to the active state.
		/// </summary>
		internal static void ApplyKeepAliveState(CodabixEntityObject module, Action<bool>? complete)
		{
			var members = module.GetMembers();
			try
			{
				if (module.Binding.IsBound)
				{
					var nodeService = module.Binding.Service.NodeService;
					var sourceNode = module.Binding.Node;
					var moduleChildren = sourceNode.Children.ToArray();
					if (sourceNode.FindNode((CodabixNodeQueryIdentifier)nameof(IsActive), CodabixFindNodeOptions.FollowVirtualLinks) is { } targetIsActiveNode)
					{
						var deleteKeepAlive = false;
						var sourceChildNodes = moduleChildren;
						for (var i = 0; i < sourceChildNodes.Length; i++)
						{
							var sourceChildNode = sourceChildNodes[i];
							if (!members.Any(member => member.Name == sourceChildNode.Name))
							{
								if (sourceChildNode.Name == "KeepAlive")
								{
									deleteKeepAlive = true;
								}
								nodeService.CurrentNodeLock.DeleteNode((CodabixNodeQueryIdentifier)sourceChildNode.Identifier);
							}
						}

						if (deleteKeepAlive && complete != null)
						{
							module.Binding.Service.NodeService.WriteNodeValueScheduled(targetIsActiveNode, new CodabixNodeValue(true));
							complete.Invoke(true);
						}
					}
				}
			}
			catch (Exception ex) when (ex.CanCatch())
			{
			}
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
			ApplyKeepAliveState(this, null);
		}

		/// <summary>
		/// Raises the <see cref="InvokeRequested"/> event.
		/// </summary>
		/// <param name="e">A <see cref="CodabixModuleControlRequestEventArgs"/> that contains the event data.</param>
		protected virtual void OnInvokeRequested(CodabixModuleControlRequestEventArgs e)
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
			Sequence = CodabixModuleControlSequence.Stopped;
			if (GetMember(nameof(IsActive)) is ICodabixEntityValueMember isActiveMember)
			{
				isActiveMember.ValueChanged += IsActiveMember_ValueChanged;
			}
		}

		#endregion
	}
}
