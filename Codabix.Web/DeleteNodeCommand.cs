/*
 * WebCommand carrying the required Id of one node to delete.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web
{
    public class DeleteNodeCommand : WebCommand
    {
        [Required]
        public string Id { get; set; }
    }
}
