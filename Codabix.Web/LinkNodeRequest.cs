/*
 * Request body for one link, wrapping a single required LinkNodeCommand.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class LinkNodeRequest
{
    [Required]
    public LinkNodeCommand Command { get; set; }
}
