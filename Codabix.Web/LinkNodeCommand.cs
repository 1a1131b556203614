/*
 * A single link command that carries two required node ids, Id and DestinationId.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class LinkNodeCommand : WebCommand
{
	[Required]
	public string Id { get; set; }
	
	[Required]
	public string DestinationId { get; set; }
}
