using System;

namespace Codabix.EntityModel
{
	public partial class CodabixEntityStub
	{
		public CodabixEntityStub(Guid identifier)
			: base(identifier)
		{
		}
	}
}
