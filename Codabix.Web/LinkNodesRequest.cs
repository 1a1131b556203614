/*
 * A batch of link commands. The constructor sets IsSingleTransaction to true, so it stays true
 * when the JSON leaves it out.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class LinkNodesRequest
{
	public LinkNodesRequest()
	{
	    IsSingleTransaction = true;
	}
	
	[Required]
	public IEnumerable<LinkNodeCommand> Commands { get; set; }

	public bool IsSingleTransaction { get; set; }
}
