// Runs in every script session before the script: puts the runtime's objects (ScriptRuntime.Install) under the
// names scripts use.
var codabix = __natives.codabix;
var logger = __natives.logger;
var timer = __natives.timer;
var runtime = __natives.runtime;
runtime.handleAsync = __natives.helper.handleAsync;
codabix.history = __natives.history;
var Blob = __natives.Blob, NodeValue = __natives.NodeValue;
var Type = __natives.Type, TypeValue = __natives.TypeValue, NodeStructure = __natives.NodeStructure, CodabixObject = __natives.CodabixObject;
var io = { net: __natives.net, streams: __natives.streams, file: __natives.file };
var setTimeout = timer.setTimeout, setInterval = timer.setInterval, clearTimeout = timer.clearTimeout, clearInterval = timer.clearInterval;
delete this.__natives;
