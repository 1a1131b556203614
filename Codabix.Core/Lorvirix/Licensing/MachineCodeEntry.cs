/*
 * Stores a machine code's bytes together with a version number and a kind, all fixed at
 * construction.
 */
using System;
namespace Lorvirix.Licensing
{
	internal sealed class MachineCodeEntry
	{
		private readonly Byte[] code;
		private readonly Int16 version;
		private readonly Lorvirix.Machine.kb kind;

		public MachineCodeEntry(Byte[] code, Int16 version, Lorvirix.Machine.kb kind)
		{
			this.code = code;
			this.version = version;
			this.kind = kind;
		}
	}
}
