// This file is compiled by two projects: the script interface plugin (EnvironmentObject, WebSocketReadStream; Jurassic)
// and the engine, which defines CODABIX_ENGINE (ScriptRepository runs the engine's database).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Common;
#if !CODABIX_ENGINE
using Jurassic.Library;
#endif
using Lorvirix;

#pragma warning disable IDE0018

#if !CODABIX_ENGINE
internal sealed partial class EnvironmentObject : ObjectInstance
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FunctionInstance onMessageFunction;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EventSubscription messageSubscription;

    public EnvironmentObject(ScriptRuntime runtime)
        : base(runtime.GetSession().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, StringLookup.beb(2120465631), Close, 1, false, null);
        runtime.DefineMember(this, StringLookup.beb(2120465645), Send, 1, true, null);
        runtime.DefineAccessor(this, StringLookup.beb(2120465674), GetOnMessage, SetOnMessage, true);
        DefineProperty(StringLookup.beb(2120465691), new PropertyDescriptor(Environment.NewLine, PropertyAttributes.Sealed), true);
        DefineProperty(StringLookup.beb(2120465709), new PropertyDescriptor(new ScriptContextObject(runtime), PropertyAttributes.Sealed), true);
        DefineProperty(StringLookup.beb(2120465712), new PropertyDescriptor(new HostFunctionsObject(runtime), PropertyAttributes.Sealed), true);
    }
}
#endif

#if CODABIX_ENGINE
internal sealed partial class ScriptRepository : ICodabixScriptService, ICodabixService
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly CodabixScriptStrictnessLevel[] strictnessLevels = Enum.GetValues<CodabixScriptStrictnessLevel>();

    public IEnumerable<ICodabixScript> GetScripts(bool includeSource, long? id = null)
    {
        using var connection = Database.OpenDbConnection(DatabaseKind.Codabix, false, false, true);

        using var command = connection.CreateCommand();

        var scripts = new List<ICodabixScript>();

        command.SetCommandTextExt
        (
            StringLookup.beb(2120456319)
            + (includeSource ? StringLookup.beb(2120456438) : string.Empty)
            + StringLookup.beb(2120456482)
            + (id.HasValue ? StringLookup.beb(2120456547) : StringLookup.beb(2120456560))
            + StringLookup.beb(2120456582)
        );

        if (id != null)
        {
            command.AddParameterExt(StringLookup.beb(2120456591), id.GetValueOrDefault());
        }

        using var reader = command.ExecuteReader();

        while (reader.Read())
        {
            string? sourceScript = includeSource ? reader.GetString(StringLookup.beb(2120456597)) : null;
            string? compiledSourceScript = !includeSource || reader.IsDBNull(StringLookup.beb(2120456621)) ? null : reader.GetString(StringLookup.beb(2120456621));

            var script = new ScriptInfo
                (
                    reader.GetInt64(StringLookup.beb(2120456632)),
                    reader.GetString(StringLookup.beb(2120456641)),
                    reader.IsDBNull(StringLookup.beb(2120456660)) ? null : reader.GetString(StringLookup.beb(2120456660)),
                    (CodabixScriptStrictnessLevel)reader.GetInt32(StringLookup.beb(2120456674)),
                    reader.GetInt32(StringLookup.beb(2120457734)) != 0,
                    (CodabixScriptState)reader.GetInt32(StringLookup.beb(2120457748)),
                    sourceScript,
                    compiledSourceScript
                );

            scripts.Add(script);
        }

        return scripts;
    }

    public long CreateScript(CodabixScriptStructure script)
    {
        ValidateScriptStructure(script, true);

        using var connection = Database.OpenDbConnection(DatabaseKind.Codabix, false, false, true);
        using var transaction = connection.BeginTransaction();

        try
        {
            using var command = connection.CreateCommand();

            command.Transaction = transaction;

            long revision = command.GetNextSequenceValue(StringLookup.beb(2120457773), 1);

            command.SetCommandTextExt
            (
                string.Concat(new[]
                {
                    StringLookup.beb(2120457788),
                    StringLookup.beb(2120457819),
                    StringLookup.beb(2120457847),
                    StringLookup.beb(2120457858),
                    StringLookup.beb(2120457880),
                    StringLookup.beb(2120457924),
                    StringLookup.beb(2120457946),
                    StringLookup.beb(2120457978),
                    StringLookup.beb(2120458001),
                    StringLookup.beb(2120458044),
                    StringLookup.beb(2120458065),
                    StringLookup.beb(2120458105),
                    StringLookup.beb(2120458147),
                    StringLookup.beb(2120458180),
                    StringLookup.beb(2120458203),
                    StringLookup.beb(2120458232),
                    StringLookup.beb(2120457242),
                    StringLookup.beb(2120457259),
                    StringLookup.beb(2120457277),
                    StringLookup.beb(2120457291),
                    StringLookup.beb(2120457312),
                    StringLookup.beb(2120457359),
                    StringLookup.beb(2120457380),
                    StringLookup.beb(2120457415),
                    StringLookup.beb(2120457437),
                    StringLookup.beb(2120457467),
                    StringLookup.beb(2120457503),
                    StringLookup.beb(2120457542),
                    StringLookup.beb(2120457571),
                    StringLookup.beb(2120457594),
                    command.GetNowExpression(),
                    StringLookup.beb(2120457601),
                    StringLookup.beb(2120457571),
                    StringLookup.beb(2120457594),
                    command.GetNowExpression(),
                    StringLookup.beb(2120456582)
                })
            );

            command.CommandText += command.GetSqlForGettingLastInsertedID();

            command.AddParameterExt(StringLookup.beb(2120457622), script.Name);
            command.AddParameterExt(StringLookup.beb(2120457626), (object?)script.Description ?? DBNull.Value);
            command.AddParameterExt(StringLookup.beb(2120457641), (int)script.StrictnessLevel);
            command.AddParameterExt(StringLookup.beb(2120457674), script.Enabled ? 1 : 0);
            command.AddParameterExt(StringLookup.beb(2120457689), script.SourceScript);

            {
                if (script.CompiledScript == null)
                {
                    command.AddParameterExt(StringLookup.beb(2120457726), DBNull.Value);
                    command.AddParameterExt(StringLookup.beb(2120454666), DBNull.Value);
                    command.AddParameterExt(StringLookup.beb(2120454692), DBNull.Value);
                    command.AddParameterExt(StringLookup.beb(2120454725), DBNull.Value);
                }
                else
                {
                    command.AddParameterExt(StringLookup.beb(2120457726), script.SourceScript);
                    command.AddParameterExt(StringLookup.beb(2120454666), script.CompiledScript);
                    command.AddParameterExt(StringLookup.beb(2120454692), script.CompiledScriptDeclaration);
                    command.AddParameterExt(StringLookup.beb(2120454725), script.CompiledScriptSourceMap);
                }
            }

            command.AddParameterExt(StringLookup.beb(2120454756), revision);
            command.AddParameterExt(StringLookup.beb(2120454776), 1L);

            long newId = Database.ValidateGeneratedID((long)command.ExecuteScalar()!);
            command.Parameters.Clear();
            transaction.Commit();

            return newId;
        }
        catch (Exception e) when (e.CanCatch())
        {
            transaction.RollbackIgnoreException();
            throw;
        }
    }

    private struct ScriptWriteState
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DbCommand command;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public StringBuilder setClauses;
    }

    public void UpdateScript
    (
        long id,
        CodabixScriptStructure script
    )
    {
        ValidateScriptStructure
        (
            script,
            false
        );

        if ((script == null) || script.NameIsSet || script.DescriptionIsSet || script.StrictnessLevelIsSet || script.EnabledIsSet || script.SourceScriptIsSet || script.CompiledScriptIsSet)
        {
            using var connection = Database.OpenDbConnection(DatabaseKind.Codabix, false, false, true);
            using var transaction = connection.BeginTransactionExt();

            try
            {
                ScriptWriteState state = default;
                state.command = connection.CreateCommand();

                using (state.command)
                {
                    state.command.Transaction = transaction;

                    long? revision = null;

                    if (script!.CompiledScriptIsSet)
                    {
                        revision = state.command.GetNextSequenceValue(StringLookup.beb(2120457773), 1);
                    }

                    state.setClauses = new StringBuilder();

                    if (script.NameIsSet)
                    {
                        SetParameter(StringLookup.beb(2120456641), script.Name, ref state);
                    }

                    if (script.DescriptionIsSet)
                    {
                        SetParameter(StringLookup.beb(2120456660), (object?)script.Description ?? DBNull.Value, ref state);
                    }

                    if (script.StrictnessLevelIsSet)
                    {
                        SetParameter(StringLookup.beb(2120456674), (int)script.StrictnessLevel, ref state);
                    }

                    if (script.EnabledIsSet)
                    {
                        SetParameter(StringLookup.beb(2120457734), script.Enabled ? 1 : 0, ref state);
                    }

                    if (script.SourceScriptIsSet)
                    {
                        SetParameter(StringLookup.beb(2120456597), script.SourceScript, ref state);
                    }

                    if (revision != null)
                    {
                        SetParameter(StringLookup.beb(2120454793), revision.Value, ref state);
                        SetParameter(StringLookup.beb(2120456621), script.SourceScript, ref state);
                        SetParameter(StringLookup.beb(2120454828), script.CompiledScript, ref state);
                        SetParameter(StringLookup.beb(2120454841), script.CompiledScriptDeclaration, ref state);
                        SetParameter(StringLookup.beb(2120454873), script.CompiledScriptSourceMap, ref state);
                    }

                    if (state.command.Parameters.Count == 0)
                    {
                        return;
                    }

                    state.command.CommandText = string.Concat(new[]
                    {
                        StringLookup.beb(2120454907),
                        StringLookup.beb(2120457594),
                        state.setClauses.ToString(),
                        StringLookup.beb(2120457601),
                        StringLookup.beb(2120454936),
                        state.command.GetNowExpression(),
                        StringLookup.beb(2120457601),
                        StringLookup.beb(2120454968),
                        StringLookup.beb(2120455021)
                    });

                    state.command.AddParameterExt(StringLookup.beb(2120456591), id);
                    state.command.AddParameterExt(StringLookup.beb(2120454776), 1L);

                    int affected = state.command.ExecuteNonQuery();
                    state.command.Parameters.Clear();

                    if (affected == 0)
                    {
                        throw new ArgumentException(StringLookup.beb(2120455071) + id.ToInvariantString() + StringLookup.beb(2120455092));
                    }

                    transaction.Commit();
                }
            }
            catch (Exception e) when (e.CanCatch())
            {
                transaction.RollbackIgnoreException();
                throw;
            }
        }
    }

    public void DeleteScript(long id)
    {
        using var connection = Database.OpenDbConnection(DatabaseKind.Codabix, false, false, true);
        using var transaction = connection.BeginTransactionExt();

        try
        {
            using var command = connection.CreateCommand();

            command.Transaction = transaction;

            command.CommandText = string.Concat(new[]
            {
                StringLookup.beb(2120454907),
                StringLookup.beb(2120455119),
                StringLookup.beb(2120454936),
                command.GetNowExpression(),
                StringLookup.beb(2120457601),
                StringLookup.beb(2120454968),
                StringLookup.beb(2120455021)
            });

            command.AddParameterExt(StringLookup.beb(2120456591), id);
            command.AddParameterExt(StringLookup.beb(2120454776), 1L);

            int affected = command.ExecuteNonQuery();
            command.Parameters.Clear();

            if (affected == 0)
            {
                throw new ArgumentException(StringLookup.beb(2120455071) + id.ToInvariantString() + StringLookup.beb(2120455092));
            }

            transaction.Commit();
        }
        catch (Exception e) when (e.CanCatch())
        {
            transaction.RollbackIgnoreException();
            throw;
        }
    }
}
#endif

#if !CODABIX_ENGINE
internal sealed class WebSocketReadStream : Stream
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly WebSocket webSocket;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool messageEnded;

    public WebSocketReadStream(WebSocket webSocket, bool messageEnded)
    {
        this.webSocket = webSocket;
        this.messageEnded = messageEnded;
    }

    public override bool CanRead
    {
        get
        {
            return true;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return false;
        }
    }

    public override long Length
    {
        get
        {
            throw new NotSupportedException();
        }
    }

    public override long Position
    {
        get
        {
            throw new NotSupportedException();
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public override void Flush()
    {
        throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException(StringLookup.beb(2120462352));
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        return ReadAsync(new Memory<byte>(buffer, offset, count), cancellationToken).AsTask();
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken)
    {
        int count;

        if (messageEnded)
        {
            count = 0;
        }
        else
        {
            var result = await webSocket.ReceiveAsync(buffer, cancellationToken);
            if (result.EndOfMessage) messageEnded = true;
            count = result.Count;
        }
        return count;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }
}
#endif
