using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Web;
using Codabix.Web.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using NSwag.Annotations;

namespace Codabix.RestInterfacePlugin.Controllers;

/// <summary> Provides methods to access and modify the node tree. </summary>
[Authorize]
[ApiController]
public class NodesController : ControllerBase
{
    private const int MaxCount = 10000;

    private readonly System.Text.Json.JsonSerializerOptions serializerOptions;

    private readonly NodeServiceController NodeServiceController;

    public NodesController(IActionContextAccessor actionContextAccessor)
    {
        this.serializerOptions = new System.Text.Json.JsonSerializerOptions();
        JsonOptionConfigurator.Configure(this.serializerOptions);
        this.NodeServiceController = new NodeServiceController(Plugin.Instance.NodeService, Plugin.Instance.UserService, actionContextAccessor.ActionContext.HttpContext.User, actionContextAccessor.ActionContext.HttpContext);
    }

    #region Create

    /// <summary> Creates a new node. </summary>
    /// <param name="createNode"> Describes the new node. </param>
    /// <returns> Returns the identifier of the new node. </returns>
    [Route("")]
    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<CreateNodeResult>> CreateNode([FromBody] CreateNode createNode)
    {
        var request = new CreateNodeRequest
        {
            Command = new CreateNodeCommand
            {
                Node = createNode
            }
        };
        var response = await this.NodeServiceController.CreateNode(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.CreatedAtAction(nameof(ReadNode), new { id = response.Result!.Id }, new CreateNodeResult(null, response.Result.Id));
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Creates multiple nodes in the same context. </summary>
    /// <param name="request"> Describes the nodes to create. </param>
    /// <returns> Returns the results of the creation of each node. </returns>
    [HttpPost("batch")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(401, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<CreateNodesResponse>> CreateNodes(CreateNodesRequest request)
    {
        var response = await this.NodeServiceController.CreateNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        if (response.Status == WebResponseStatus.Partial)
        {
            return MultiStatusResponseFactory.Create(this.HttpContext, response.Error!.Title!, response.Error.Detail!,
                response.Result!, response.Error!.Errors);
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region MISC

    [OpenApiIgnore]
    [Route("{*url}", Order = 999)]
    public IActionResult CatchAll(string url)
    {
        return NotFoundResponseFactory.Create(this.HttpContext, "Route", "Invalid route, try /plugin-api/opcua/nodes." + url);
    }

    #endregion


    #region Delete

    /// <summary> Deletes a node. </summary>
    /// <param name="id"> The identifier of the node to delete. </param>
    /// <returns> Returns a value indicating whether the node was deleted. </returns>
    [HttpDelete("{id}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<DeleteNodesResponse>> DeleteNode([FromRoute] CodabixNodeQueryIdentifier id)
    {
        var request = new DeleteNodeRequest
        {
            Command = new DeleteNodeCommand
            {
                Id = id.ToString()
            }
        };
        var response = await this.NodeServiceController.DeleteNode(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.NoContent();
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Deletes multiple nodes. </summary>
    /// <param name="request"> Describes the nodes to delete. </param>
    /// <returns> Returns the results of the deletion of each node. </returns>
    [HttpDelete("batch")]
    [ProducesResponseType(204)]
    [ProducesResponseType(207, Type = typeof(ProblemDetails))]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(401, Type = typeof(ProblemDetails))]
    [SeparatedQueryString(CommaSeparatedAttribute.Token)]
    public async Task<ActionResult<DeleteNodesResponse>> DeleteNodes([FromBody] DeleteNodesRequest request)
    {
        var response = await this.NodeServiceController.DeleteNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.NoContent();
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Deletes all child nodes of a node. </summary>
    /// <param name="id"> The identifier of the node. </param>
    /// <returns> Returns a value indicating whether the node was deleted. </returns>
    [HttpDelete("{id}/children")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<DeleteChildNodesResponse>> DeleteChildNodes([FromRoute] CodabixNodeQueryIdentifier id, [FromQuery] bool isSingleTransaction = true)
    {
        var request = new DeleteChildNodesRequest
        {
            Command = new DeleteChildNodesCommand()
            {
                Id = id.ToString()
            },
            IsSingleTransaction = isSingleTransaction
        };
        var response = await this.NodeServiceController.DeleteChildNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.NoContent();
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region Link

    [HttpPatch("{id}/link/{destinationId}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult> LinkNode([FromRoute] CodabixNodeQueryIdentifier id, [FromRoute] CodabixNodeQueryIdentifier destinationId)
    {
        var request = new LinkNodeRequest()
        {
            Command = new LinkNodeCommand()
            {
                Id = id.ToString(),
                DestinationId = destinationId.ToString()
            }
        };
        var response = await this.NodeServiceController.LinkNode(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.NoContent();
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    [HttpPatch("batch/link")]
    [ProducesResponseType(204)]
    [ProducesResponseType(207, Type = typeof(ProblemDetails))]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(401, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult> LinkNodes([FromBody] LinkNodesRequest request)
    {
        var response = await this.NodeServiceController.LinkNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.NoContent();
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region Read

    /// <summary> Reads a node. </summary>
    /// <param name="id"> The identifier of the node. </param>
    /// <returns> Returns the requested node. </returns>
    [HttpGet("{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<ReadNode>> ReadNode([FromRoute] CodabixNodeQueryIdentifier id, [FromQuery, CommaSeparated] List<NodePropertyEnum> properties)
    {
        var request = new ReadNodeRequest
        {
            Command = new ReadNodeCommand
            {
                Id = id.ToString()
            },
            Properties = properties
        };
        var response = await this.NodeServiceController.ReadNode(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response!.Result!.Node;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Reads multiple nodes. </summary>
    /// <param name="nodes"> The nodes to read. </param>
    /// <param name="properties"> The properties of the nodes to return. </param>
    /// <returns> Returns the requested nodes. </returns>
    [HttpGet("batch")]
    [ProducesResponseType(200)]
    [ProducesResponseType(207, Type = typeof(ProblemDetails))]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [SeparatedQueryString(CommaSeparatedAttribute.Token)]
    public async Task<ActionResult<ReadNodesResponse>> ReadNodes([FromQuery, CommaSeparated] List<CodabixNodeQueryIdentifier> nodes, [FromQuery, CommaSeparated] List<NodePropertyEnum> properties)
    {
        var request = new ReadNodesRequest
        {
            Commands = nodes.Select(e => new ReadNodeCommand
            {
                Id = e.ToString()
            }),
            Properties = properties
        };
        var response = await this.NodeServiceController.ReadNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);

    }


    /// <summary> Reads all child nodes of a node. </summary>
    /// <param name="id"> The identifier of the node. </param>
    /// <param name="properties"> The properties of the nodes to return. </param>
    /// <param name="count"> Defines how many nodes to return. Default is 1,000. </param>
    /// <param name="offset"> Defines how many nodes to skip. </param>
    /// <returns> Returns the found child nodes. </returns>
    [HttpGet("{id}/children")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<ReadChildNodesResponse>> ReadChildNodes(CodabixNodeQueryIdentifier id, [FromQuery, CommaSeparated] List<NodePropertyEnum> properties, [Range(1, 1000), FromQuery] int count = 1000, [Range(0, int.MaxValue), FromQuery] int offset = 0)
    {
        var request = new ReadChildNodesRequest
        {
            Command = new ReadChildNodesCommand
            {
                Id = id.ToString()
            },
            Properties = properties,
            Count = count,
            Offset = offset
        };
        var response = await this.NodeServiceController.ReadChildNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region Find


    /// <summary> Finds multiple nodes. </summary>
    /// <param name="name"> The unqualified name of the nodes. </param>
    /// <param name="properties"> The properties of the nodes to return. </param>
    /// <param name="offset"> Defines how many nodes to skip. </param>
    /// <param name="count"> Defines how many nodes to return. </param>
    /// <param name="partMatch"> Defines a value indicating whether match to only part of the name. </param>
    /// <param name="ignoreCase"> Defines a value indicating whether ignore lower case or upper case of the name. </param>
    /// <param name="baseNode"> Defines the base node from where to search. </param>
    /// <returns> Returns the found nodes. </returns>
    [HttpGet("find/many")]
    [ProducesResponseType(200, Type = typeof(ReadNodesResponse))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<FindNodesResponse>> FindNodes([Required, FromQuery] string name, [FromQuery, CommaSeparated] List<NodePropertyEnum> properties, [Range(0, int.MaxValue), FromQuery] int offset, [Range(1, 1000), FromQuery] int count, [FromQuery] bool partMatch = false, [FromQuery] bool ignoreCase = false, [FromQuery] CodabixNodeQueryIdentifier baseNode = null)
    {
        var request = new FindNodesRequest
        {
            Name = name,
            Properties = properties,
            Offset = offset,
            Count = count,
            PartMatch = partMatch,
            IgnoreCase = ignoreCase,
            BaseNode = baseNode?.ToString()
        };
        var response = await this.NodeServiceController.FindNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Finds a node. </summary>
    /// <param name="path"> The path to the node, separated by '/'. </param>
    /// <param name="properties"> The properties of the node to return. </param>
    /// <param name="baseNode"> Defines the base node from where to search. </param>
    /// <returns> Returns the found node. </returns>
    [HttpGet("find")]
    [ProducesResponseType(200, Type = typeof(ReadNode))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<ReadNode>> FindNode([Required, FromQuery] string path, [FromQuery, CommaSeparated] List<NodePropertyEnum> properties, [FromQuery] CodabixNodeQueryIdentifier baseNode = null)
    {
        var request = new FindNodeRequest
        {
            Path = path,
            Properties = properties,
            BaseNode = baseNode?.ToString()
        };
        var response = await this.NodeServiceController.FindNode(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response.Result!.Node;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region Update

    /// <summary> Updates a node. </summary>
    /// <param name="id"> The identifier of the node to update. </param>
    /// <param name="updateNode"> Describes the changes to the respective node. </param>
    [HttpPatch("{id}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult> UpdateNode([FromRoute] CodabixNodeQueryIdentifier id, [FromBody] UpdateNode updateNode)
    {
        var request = new UpdateNodeRequest
        {
            Command = new UpdateNodeCommand
            {
                Id = id.ToString(),
                Node = updateNode
            }
        };
        var response = await this.NodeServiceController.UpdateNode(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return this.NoContent();
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Updates multiple nodes. </summary>
    /// <param name="request"> Describes the updates to the respective nodes. </param>
    [HttpPatch("batch")]
    [ProducesResponseType(204)]
    [ProducesResponseType(207, Type = typeof(ProblemDetails))]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(401, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<UpdateNodesResponse>> UpdateNodes([FromBody] UpdateNodesRequest request)
    {
        var response = await this.NodeServiceController.UpdateNodes(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region Value/Read

    /// <summary> Reads the value of a node. </summary>
    /// <param name="id"> The node identifier. </param>
    /// <param name="properties"> The properties that should be returned. </param>
    /// <param name="performRead"> Override the cache policy to always return a new value. </param>
    /// <param name="timeToLive"> Limit perform reads per second on a node. </param>
    /// <returns> Returns the current value of a node with additional node information like data type. </returns>
    [HttpGet("{id}/value")]
    [ProducesResponseType(200)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(403, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<NodeValue>> ReadNodeValue([FromRoute] CodabixNodeQueryIdentifier id, [FromQuery, CommaSeparated] List<ValuePropertyEnum> properties, [FromQuery] bool performRead = false, [FromQuery] int? timeToLive = null)
    {
        var request = new ReadNodeValueRequest
        {
            Command = new ReadNodeCommand
            {
                Id = id.ToString()
            },
            Properties = properties,
            PerformRead = performRead,
            TimeToLive = timeToLive
        };
        var response = await this.NodeServiceController.ReadNodeValue(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response!.Result!.Value;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Reads the value of multiple nodes. </summary>
    /// <param name="nodes"> An list of node identifiers to read. </param>
    /// <param name="properties"> List of properties to request. </param>
    /// <param name="performRead"> Value indicating whether to always read the value of the node instead of using the cached value. </param>
    /// <param name="timeToLive"> Limit perform reads per second on a node. </param>
    /// <returns> Returns the read values combined with additional information. </returns>
    [HttpGet("batch/value")]
    [ProducesResponseType(200)]
    [ProducesResponseType(207, Type = typeof(ProblemDetails))]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(401, Type = typeof(ProblemDetails))]
    [SeparatedQueryString(CommaSeparatedAttribute.Token)]
    public async Task<ActionResult<ReadNodeValuesResponse>> ReadNodeValues([FromQuery, CommaSeparated] List<CodabixNodeQueryIdentifier> nodes, [FromQuery] List<ValuePropertyEnum> properties, [FromQuery] bool performRead = false, [FromQuery] int? timeToLive = null)
    {
        var request = new ReadNodeValuesRequest
        {
            Commands = nodes.Select(e => new ReadNodeValueCommand { Id = e.ToString() }),
            Properties = properties,
            PerformRead = performRead,
            TimeToLive = timeToLive,
        };
        var response = await this.NodeServiceController.ReadNodeValues(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);

    }


    /// <summary> Reads the value history of a node. </summary>
    /// <remarks> This method may be suspended at the moment. </remarks>
    /// <param name="id"> The node identifier. </param>
    /// <param name="start"> Defines the start of the time frame. </param>
    /// <param name="end"> Defines the end of the time frame. </param>
    /// <param name="timeRange"> Defines the start or end of the time frame based on the current time. </param>
    /// <param name="timeInterval"> Defines the time segment width of statistical descriptors in ticks. The end represents the start value. NULL will switch to raw values return mode. </param>
    /// <param name="properties"> Describes the info and value properties that should be included in the response. When omitted the value will be returned. </param>
    /// <param name="limit"> Defines how many intervals or values could be returned. </param>
    /// <param name="skipFirst"> Defines whether to skip the exact matching first value. Similar to exclusive start. </param>
    /// <returns> Returns the requested values and timestamps for each requested node. </returns>
    [HttpGet("{id}/value/history")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<ReadNodeValueHistoryResponse>> ReadNodeValueHistory([FromRoute] CodabixNodeQueryIdentifier id, [FromQuery] DateTime? start, [FromQuery] DateTime? end, [FromQuery] PredefinedTimeRange? timeRange, [FromQuery, Range(50, long.MaxValue)] long? timeInterval, [FromQuery, CommaSeparated] List<ValuePropertyEnum> properties = null, [FromQuery, Range(1, 1000)] int limit = 1000, [FromQuery] bool skipFirst = false)
    {
        var request = new ReadNodeValueHistoryRequest
        {
            Command = new ReadNodeValueHistoryCommand
            {
                Id = id.ToString()
            },
            Start = start,
            End = end,
            TimeRange = timeRange,
            TimeInterval = timeInterval,
            Properties = properties,
            Limit = limit,
            SkipFirst = skipFirst
        };
        var response = await this.NodeServiceController.ReadNodeValueHistory(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Reads the value history of multiple nodes. </summary>
    /// <remarks> This method may be suspended at the moment. </remarks>
    /// <param name="nodes"> The nodes to read. </param>
    /// <param name="start"> Defines the start of the time frame. </param>
    /// <param name="end"> Defines the end of the time frame. </param>
    /// <param name="timeRange"> Defines the start or end of the time frame based on the current time. </param>
    /// <param name="timeInterval"> Defines the time segment width of statistical descriptors in ticks. The end represents the start value. 0 will switch to raw values return mode. </param>
    /// <param name="properties"> Describes the info and value properties that should be included in the response. When omitted the value will be returned. </param>
    /// <param name="limit"> Defines how many intervals or values could be returned. </param>
    /// <param name="skipFirst"> Defines whether to skip the exact matching first value. </param>
    /// <returns> Returns the requested values and timestamps for each requested node. </returns>
    [HttpGet("batch/value/history")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<ReadNodesValueHistoryResponse>> ReadNodesValueHistory([FromQuery] List<CodabixNodeQueryIdentifier> nodes, [FromQuery] DateTime? start, [FromQuery] DateTime? end, [FromQuery] PredefinedTimeRange? timeRange, [FromQuery, Range(50, long.MaxValue)] long timeInterval = 0, [FromQuery, CommaSeparated] List<ValuePropertyEnum> properties = null, [FromQuery, Range(1, 1000)] int limit = 1000, [FromQuery] bool skipFirst = false)
    {
        var request = new ReadNodesValueHistoryRequest
        {
            Commands = nodes.Select(e => new ReadNodeValueHistoryCommand { Id = e.ToString() }),
            Start = start,
            End = end,
            TimeRange = timeRange,
            TimeInterval = timeInterval,
            Properties = properties,
            Limit = limit,
            SkipFirst = skipFirst
        };
        var response = await this.NodeServiceController.ReadNodesValueHistory(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }

    #endregion


    #region Value/Write

    /// <summary> Writes the value of a node. </summary>
    /// <remarks> This method may be suspended at the moment. </remarks>
    /// <param name="id"> The node identifier. </param>
    /// <param name="value"> The value to write. </param>
    /// <returns> Returns the operation status. </returns>
    [HttpPost("{id}/value")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<CodabixNodeValueStatus>> WriteNodeValue([FromRoute] CodabixNodeQueryIdentifier id, [FromBody] NodeValue value)
    {
        var request = new WriteNodeValueRequest
        {
            Command = new WriteNodeValueCommand
            {
                Id = id.ToString(),
                Value = value
            }
        };
        var response = await this.NodeServiceController.WriteNodeValue(request);
        if (response.Status == WebResponseStatus.Success)
        {
            var status = response.Result!.Status;
            return status.HasValue ? status.Value : null;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }


    /// <summary> Writes the value of multiple nodes. </summary>
    /// <remarks> This method may be suspended at the moment. </remarks>
    /// <param name="request"> Defines the nodes and values to write. </param>
    /// <returns> Returns success or errors for each node operation. </returns>
    [HttpPost("batch/value")]
    [ProducesResponseType(200)]
    [ProducesResponseType(207, Type = typeof(ProblemDetails))]
    [ProducesResponseType(400, Type = typeof(ProblemDetails))]
    [ProducesResponseType(401, Type = typeof(ProblemDetails))]
    public async Task<ActionResult<WriteNodeValuesResponse>> WriteNodeValues([FromBody] WriteNodeValuesRequest request)
    {
        var response = await this.NodeServiceController.WriteNodeValues(request);
        if (response.Status == WebResponseStatus.Success)
        {
            return response;
        }
        return WebApiErrorObjectResultFactory.Create(this.HttpContext, response);
    }
    #endregion
}
