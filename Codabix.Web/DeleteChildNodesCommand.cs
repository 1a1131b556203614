/*
 * Command holding the required Id string of a node.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web
{
    public class DeleteChildNodesCommand
    {
        [Required]
        public String Id { get; set; }
    }
}
