using System;
using System.Windows.Input;
using Lorvirix;

/// <summary>
///     Stellt einen Befehl dar, der eine bestimmte Aktion ausführt.
/// </summary>
public sealed class RelayCommand : ICommand
{
	/// <summary>
	/// Each constructor assigns one execute handler and at most one predicate; the Action and Func
	/// pair ignores the command parameter, while the object pair receives it.
	/// </summary>
	Func<bool> canExecuteFunc;
	Predicate<object> canExecutePredicate;
	Action execute;
	Action<object> executeWithParameter;

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="RelayCommand" />-Klasse.
	/// </summary>
	/// <param name="execute">Der Handler, der bei Ausführung des Befehls aufgerufen werden soll.</param>
	public RelayCommand(Action execute)
	{
		Guard.DenyNull(execute, nameof(execute), false);

		this.execute = execute;
	}

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="RelayCommand" />-Klasse.
	/// </summary>
	/// <param name="execute">Der Handler, der beim Ausführen des Befehls aufgerufen werden soll.</param>
	/// <param name="canExecute">
	///     Der Handler, der bestimmt, ob der
	///     Befehl ausgeführt werden kann.
	/// </param>
	public RelayCommand(Action execute, Func<bool> canExecute)
		: this(execute)
	{
		Guard.DenyNull(canExecute, nameof(canExecute), false);

		this.canExecuteFunc = canExecute;
	}

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="RelayCommand" />-Klasse.
	/// </summary>
	/// <param name="execute">Der Handler, der bei Ausführung des Befehls aufgerufen werden soll.</param>
	public RelayCommand(Action<object> execute)
	{
		Guard.DenyNull(execute, nameof(execute), false);

		this.executeWithParameter = execute;
	}

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="RelayCommand" />-Klasse.
	/// </summary>
	/// <param name="execute">Der Handler, der bei Ausführung des Befehls aufgerufen werden soll.</param>
	/// <param name="canExecute">
	///     Der Handler, der bestimmt, ob der
	///     Befehl ausgeführt werden kann.
	/// </param>
	public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		: this(execute)
	{
		Guard.DenyNull(canExecute, nameof(canExecute), false);

		this.canExecutePredicate = canExecute;
	}

	/// <summary>
	///     Tritt ein, wenn sich Änderungen an der Bestimmung auswirken, ob der Befehl ausgeführt werden soll.
	/// </summary>
	public event EventHandler CanExecuteChanged
	{
		// Handlers attach to the static CommandManager.RequerySuggested, so CanExecute is
		// re-queried whenever WPF suggests a requery.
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
		// No constructor sets both predicates, so checking the parameterless one first does not
		// change the result.
		if (this.canExecuteFunc != null)
		{
			return this.canExecuteFunc();
		}

		if (this.canExecutePredicate != null)
		{
			return this.canExecutePredicate(parameter);
		}

		// Without a predicate the command is always executable, for any parameter including null.
		return true;
	}

	/// <summary>
	///     Führt den Befehl aus.
	/// </summary>
	/// <param name="parameter">Der zu übermittelnde Parameter.</param>
	public void Execute(object parameter)
	{
		// The constructors assign one of the two handlers; with the parameterless one the
		// parameter is ignored.
		if (this.execute != null)
		{
			this.execute();
		}
		else
		{
			this.executeWithParameter(parameter);
		}
	}
}
