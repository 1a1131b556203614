namespace Codabix {
  public partial class CodabixTimeoutManager {
    /// <summary>
    /// Ein überwachter Vorgang: die verbleibende Zeit bis zum Zeitlimit, ob sie gezählt wird und ob der Rückruf
    /// ausgeführt wurde. Ein neuer Vorgang wird erst ab dem nächsten Durchlauf des Überwachungs-Threads gezählt
    /// (<see cref="Suspend"/>); jeder weitere Durchlauf zieht die gewartete Zeit ab (<see cref="WithTimeout"/>).
    /// </summary>
    private sealed partial class TimeoutEntry {
      /// <summary>Die verbleibende Zeit in Millisekunden.</summary>
      public long Timeout => _timeout;

      /// <summary>Ob die verbleibende Zeit gezählt wird.</summary>
      public bool Suspended => _isSuspended;

      /// <summary>Ob der Rückruf ausgeführt wurde.</summary>
      public bool Executed => _isExecuted;

      /// <summary>
      /// 1, wenn die Zeit gezählt wird, abgelaufen ist und der Rückruf noch nicht ausgeführt wurde, sonst 0
      /// (größer als <see cref="Timeout"/> heißt: fällig).
      /// </summary>
      public long ElapsedMilliseconds => _isSuspended && !_isExecuted && _timeout <= 0 ? 1 : 0;

      public void WithTimeout(long timeout) {
        _timeout = timeout;
      }

      public void Suspend(bool value) {
        _isSuspended = value;
      }

      public void MarkExecuted(bool value) {
        _isExecuted = value;
      }
    }
  }
}
