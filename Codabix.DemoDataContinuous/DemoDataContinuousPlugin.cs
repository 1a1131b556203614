/*
 * Runs a background loop that writes simulated values into node-service nodes for a fixed list of
 * demo devices, each on its own randomized schedule. The loop takes a write lock on every pass,
 * collects the values of the devices that are due and submits them in one scheduled write. Devices
 * with an IntNodePath get a random integer and the rest get a binary blob. A semaphore ends the
 * loop: releasing it from StopCore makes the wait return true, and the thread is then joined.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Codabix.Plugin;
using Codabix;
using Lorvirix;
using Lorvirix.Licensing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Globalization;
using Assembly = System.Reflection.Assembly;
using DateTime = System.DateTime;
using CLSCompliantAttribute = System.CLSCompliantAttribute;
using Environment = System.Environment;
using Exception = System.Exception;
using StringComparer = System.StringComparer;

namespace Codabix.DemoDataContinuous
{
    [CodabixPlugin("e323d451-7f43-4584-8ddf-947dac67df95")]
    public partial class DemoDataContinuousPlugin : CodabixPlugin
    {
        /// <summary>
        /// Holds per-device settings plus mutable schedule state (NextMessage) that only the update
        /// loop changes after start. A device whose IntNodePath is null, like the third entry, is
        /// treated as a blob device.
        /// </summary>
        private readonly List<DemoNodeSettings> _devices = new List<DemoNodeSettings>
            {
                new()
                {
                    DevicePath = "device/demo/DemoDataContinuous",
                    ClientLockPath = "demo/clientLocks/DemoDataContinuous",

                    IntNodePath = @"/device/demo/DemoDataContinuous/continuousDataInt",
                    
                    MinValue = -20,
                    MaxValue = 90
                },
                new()
                {
                    DevicePath = "device/demo/InverserCounutousDemoDevice",
                    ClientLockPath = "device/demo/InverserCounutousDemoDevice",

                    IntNodePath = @"/device/demo/InverserCounutousDemoDevice/layer/continuousDataInverse",
                    
                    MinValue = 10,
                    MaxValue = 110
                },
                new()
                {
                    MinValue = 0,
                    MaxValue = 50,

                    DevicePath = @"/device/ioThroughputDemoDevice",
                    ClientLockPath = @"/device/ioThroughputDemoDevice",

                    IsWriteClientLockNode = true
                }
            };
        
        private ICodabixNodeService _nodeService;
        private ICodabixUserService _clientService;
        /// <summary>
        /// Runs the parameterless UpdateCyclically; StopCore joins it after signalling the
        /// semaphore.
        /// </summary>
        private Thread _newValuesThread;
        /// <summary>
        /// Acts as a stop signal rather than a lock. The loop disposes it when it exits.
        /// </summary>
        private SemaphoreSlim _threadStopHelper;

        public DemoDataContinuousPlugin(ICodabixPluginHost host) : base(host)
        {
        }

        /// <summary>
        /// Release comes first so the thread's pending Wait returns true and the loop ends; Join
        /// then blocks until the thread has left, including any write still running.
        /// </summary>
        protected override void StopCore()
        {
            _ = _threadStopHelper.Release();
            _newValuesThread.Join();
        }
        
        /// <summary>
        /// Returns default parameters whatever canUseEvaluationParameters says.
        /// </summary>
        protected override LicenseCodeParameters GetFallbackLicenseParameters(bool canUseEvaluationParameters)
        {
            return new LicenseCodeParameters();
        }

        /// <summary>
        /// Devices are checked once per wake-up. Each device's countdown is reduced by the time
        /// just slept, and the next sleep is the smallest remaining countdown.
        /// </summary>
        private void UpdateCyclically(SemaphoreSlim threadStopHelper, List<DemoNodeSettings> devices)
        {
            var rnd = new Random();

            using (threadStopHelper)
            {
                var sleepTime = 0;
                // The first Wait(0) returns at once, and every NextMessage starts at 0, so all
                // devices write on the first pass.
                while (!threadStopHelper.Wait(sleepTime))
                {
                    // The lock is held until the end of this iteration, which covers the write
                    // below, and is released before the next wait.
                    using var lck = _nodeService.EnterLock(CodabixNodeLockMode.Write);

                    var values = new List<CodabixWriteNodeValueTuple>();

                    int? minSleepTime = null;
                    for (var i = 0; i < devices.Count; i++)
                    {
                        var device = devices[i];
                        // This counts the requested sleep as the elapsed time; time spent in
                        // processing is not subtracted.
                        device.NextMessage -= sleepTime;

                        if (device.NextMessage <= 0)
                        {
                            // Sets the interval from 500 to 2400 ms in steps of 100, plus 13000
                            // for blob devices. For example, Next returning 7 gives 700 ms, or
                            // 13700 ms for a blob device.
                            device.NextMessage = rnd.Next(5, 25) * 100 + (device.IntNodePath == null ? 13000 : 0);
                            // Detached nodes still get a new schedule but get no value.
                            if (!device.ClientLock.IsDetached)
                            {
                                if (device.IntNodePath == null)
                                {
                                    var value = new byte[] { 0x00, 0x00, 0x01, 0xb3, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x7b, 0x53, 0x2f, 0x04, 0x80, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x42, 0x00, 0x00, 0x00, 0x00, 0x00, 0x16, 0x02, 0x40, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x07, 0x53, 0x74, 0x61, 0x74, 0x75, 0x73, 0x09, 0x47, 0x6f, 0x6f, 0x64, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x39, 0x05, 0x0f, 0x0c, 0x07, 0x44, 0x65, 0x73, 0x63, 0x72, 0x69, 0x70, 0x74, 0x69, 0x6f, 0x6e, 0x09, 0x47, 0x6f, 0x6f, 0x64, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x39, 0x06, 0x42, 0x00, 0x00, 0x00, 0x00, 0x00, 0x16, 0x02, 0x40, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04, 0x54, 0x49, 0x6d, 0x65, 0x40, 0x5a, 0x28, 0x5f, 0x0f, 0x4e, 0x77, 0x00, 0x20, 0x04, 0x54, 0x69, 0x6d, 0x65, 0x40, 0x5a, 0x28, 0x60, 0x03, 0xd5, 0xde, 0x00, 0x10, 0x04, 0x54, 0x69, 0x6d, 0x65, 0x40, 0x5a, 0x28, 0x5f, 0x0f, 0x4e, 0x57, 0x01, 0x39 };
                                    var fileName = "solarData214552808144.isem";
                                    var timeStamp = DateTimeOffset.Now;
                                    // The name is fileName, then a 17-digit local timestamp
                                    // (yyyyMMddHHmmssfff), then ".isem" again.
                                    var blob = new CodabixBlob(value, "application/x-sem", fileName + timeStamp.ToString(@"yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".isem");
                                    
                                    values.Add(new CodabixWriteNodeValueTuple(device.ClientLock, new CodabixNodeValue(blob)));
                                }
                                else
                                {
                                    // The upper bound is made inclusive, so the first device gets
                                    // -20 through 90.
                                    var value = rnd.Next(device.MinValue, device.MaxValue + 1);
                                    values.Add(new CodabixWriteNodeValueTuple(device.ClientLock, new CodabixNodeValue(value, DateTime.UtcNow)));
                                }
                            }
                        }

                        // Includes devices that were not due, so the loop wakes for whichever
                        // device is due soonest.
                        minSleepTime = Math.Min(minSleepTime ?? device.NextMessage, device.NextMessage);
                    }

                    // -1 applies only when the list is empty and makes Wait block until the stop
                    // signal.
                    sleepTime = minSleepTime ?? -1;
                    try
                    {
                        // Catchable failures are swallowed so one failed write does not end the
                        // loop.
                        _nodeService.WriteNodeValuesScheduled(values);
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        // ignore
                    }
                }
            }
        }

        private void UpdateCyclically()
        {
            UpdateCyclically(_threadStopHelper, _devices);
        }

        private sealed class DemoNodeSettings
        {
            public string DevicePath { get; set; }
            public string ClientLockPath { get; set; }
            
            public int MinValue { get; set; }
            public int MaxValue { get; set; }
            public bool IsWriteClientLockNode { get; set; }
            
            public string IntNodePath { get; set; }
            /// <summary>
            /// Milliseconds left until the device's next value; zero or below means due.
            /// </summary>
            public int NextMessage { get; set; }
            /// <summary>
            /// The loop writes to this node; a detached node is skipped.
            /// </summary>
            public ICodabixNode ClientLock { get; set; }
        }
    }
}
