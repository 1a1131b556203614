/*
 * Sets up a console-sized cell grid and a worker thread that runs BenchmarkMain; the thread is
 * created but not started here. A key queue and two semaphores are shared between the main side
 * and the worker. The constructor validates its arguments and the console size, turns the speed
 * setting into a delay, and records the grid's border indices.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Lorvirix.Platform.Console;

internal sealed partial class ScreenBuffer
{
    private readonly MessageHandler _interpreter;

    private readonly string _path;

    private readonly int _msInterval;

    private readonly TerminalFormatter _terminalFormatter;

    private readonly StringBuilder _lastError = new StringBuilder();

    private readonly Random _randomGenerator = new Random();

    private readonly ConcurrentQueue<ConsoleKeyInfo> _cki = new ConcurrentQueue<ConsoleKeyInfo>();

    /// <summary>
    /// Both semaphores start at zero, so a Wait on either one blocks until the other side calls
    /// Release.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreToThread = new SemaphoreSlim(0);

    private readonly SemaphoreSlim _semaphoreToMain = new SemaphoreSlim(0);

    private readonly Thread _thread;

    private readonly int _mapWidth;

    private readonly int _mapHeight;

    private bool _isExitRequested;

    private readonly Cell[,] _mapBugs;

    private readonly List<int> _mapWLocations = new List<int>();

    private readonly List<int> _mapBLocations = new List<int>();

    private int _coreProgramCounter;

    private int _coreBAR;

    private int _coreBUR;

    private FrameState _lastChanged;

    private FrameState _lastExecuted;

    private int _renderingFrame = 5;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenBuffer"/> class.
    /// </summary>
    /// <exception cref="ArgumentException">An argument is null or the console is too small.</exception>
    /// <exception cref="InvalidOperationException">msInterval is out of range.</exception>
    private ScreenBuffer(string path, int msInterval, TerminalFormatter terminalFormatter, MessageHandler interpreter)
    {
        // This check runs before the null checks, so an out-of-range value throws even when other
        // arguments are null.
        if (msInterval < 0 || msInterval > 10)
        {
            throw new InvalidOperationException("msInterval must be between 0 and 10. It is: " + msInterval);
        }

        _terminalFormatter = terminalFormatter ?? throw new ArgumentNullException(nameof(terminalFormatter)); _interpreter = interpreter ?? throw new ArgumentNullException(nameof(interpreter));


        _path = path ?? throw new ArgumentNullException(nameof(path));
        // Maps the 0 to 10 setting to a delay that halves about every 3.3 steps: 1 gives 180, 0
        // gives 222 and 10 gives 28.
        _msInterval = (int)Math.Round(180 * Math.Pow(2, -(msInterval - 1) * 0.3));
        if (Lorvirix.Platform.Console.ConsoleUtils.ConsoleWidth < 50 || Lorvirix.Platform.Console.ConsoleUtils.ConsoleHeight < 16)
        {
            throw new ArgumentException("The console is too small. The width must be at least 50 and the height at least 16.");
        }


        _mapWidth = Lorvirix.Platform.Console.ConsoleUtils.ConsoleWidth;
        _mapHeight = Lorvirix.Platform.Console.ConsoleUtils.ConsoleHeight;
        _thread = new Thread(BenchmarkMain);
        _mapBugs = new Cell[MemorySpace(), MapHeight()];
        // These loops list the border cells of a row-major grid that is MemorySpace() wide and
        // MapHeight() tall: the top row, the left and right edges of the inner rows, then the
        // bottom row. With 50 and 16 this gives 0 to 49, then 50 and 99 through 700 and 749, then
        // 750 to 799, for 128 indices in all with each corner listed once.
        for (var i = 0; i < MemorySpace(); i++)
        {
            _mapBLocations.Add(i);
        }

        for (var i = 1; i < MapHeight() - 1; i++)
        {
            _mapBLocations.Add(i * MemorySpace());
            _mapBLocations.Add(((i + 1) * MemorySpace()) - 1);
        }

        for (var i = 0; i < MemorySpace(); i++)
        {
            _mapBLocations.Add(((MapHeight() - 1) * MemorySpace()) + i);
        }
    }
}
