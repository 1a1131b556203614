using System;
using System.Windows.Input;
using Lorvirix;

/// <summary>
///     Stellt einen Befehl dar, der eine bestimmte Aktion ausführt.
/// </summary>
/// <typeparam name="T0">Der Typ des zu verwendeten Parameters.</typeparam>
public sealed class GenericRelayCommand<T0> : ICommand
{
	Predicate<T0> canExecute;
	Action<T0> execute;

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="GenericRelayCommand{T0}" />-Klasse.
	/// </summary>
	/// <param name="execute">Der Handler, der bei Ausführung des Befehls aufgerufen werden soll.</param>
	public GenericRelayCommand(Action<T0> execute)
	{
		Guard.DenyNull(execute, nameof(execute), false);

		this.execute = execute;
	}

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="GenericRelayCommand{T0}" />-Klasse.
	/// </summary>
	/// <param name="execute">Der Handler, der bei Ausführung des Befehls aufgerufen werden soll.</param>
	/// <param name="canExecute">
	///     Der Handler, der bestimmt, ob der
	///     Befehl ausgeführt werden kann.
	/// </param>
	public GenericRelayCommand(Action<T0> execute, Predicate<T0> canExecute)
		: this(execute)
	{
		Guard.DenyNull(canExecute, nameof(canExecute), false);

		this.canExecute = canExecute;
	}

	/// <summary>
	///     Tritt ein, wenn sich Änderungen an der Bestimmung auswirken, ob der Befehl ausgeführt werden soll.
	/// </summary>
	public event EventHandler CanExecuteChanged
	{
		// Re-evaluation follows the global requery of the WPF CommandManager, not a signal
		// specific to this command.
		add { CommandManager.RequerySuggested += value; }
		remove { CommandManager.RequerySuggested -= value; }
	}

	/// <summary>
	///     Liefert einen Wert, der angibt, ob der Befehl ausgeführt werden darf.
	/// </summary>
	/// <param name="parameter">Der zu übermittelnde Parameter.</param>
	/// <returns>
	///     <c>true</c>, wenn der Befehl ausgeführt werden kann; andernfalls <c>false</c>.
	/// </returns>
	public bool CanExecute(object parameter)
	{
		// The type test is false for null, so a null parameter disables the command even when T0
		// is a reference type; a value of another type disables it too.
		if (!(parameter is T0))
		{
			return false;
		}

		if (this.canExecute == null)
		{
			return true;
		}

		return this.canExecute((T0)parameter);
	}

	/// <summary>
	///     Führt den Befehl aus.
	/// </summary>
	/// <param name="parameter">Der zu übermittelnde Parameter.</param>
	public void Execute(object parameter)
	{
		// The parameter is cast without a type check: a value that is not a T0 throws
		// InvalidCastException, and null throws when T0 is a value type.
		this.execute((T0)parameter);
	}
}
