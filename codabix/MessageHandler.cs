/// <summary>
/// Callback taking a message and a newline flag; defaults are empty and true.
/// </summary>
internal delegate void MessageHandler(string message = "", bool newLine = true);
