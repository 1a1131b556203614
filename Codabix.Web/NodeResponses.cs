using System.Collections.Generic;

namespace Codabix.Web;

// The responses of the node service controller (NodeServiceController) that have a single result.

public class CreateNodeResponse : WebResponse<CreateNodeResult>
{
    public CreateNodeResponse()
    {
    }

    public CreateNodeResponse(CreateNodeResult result) : base(result)
    {
    }
}

public class DeleteNodeResponse : WebResponse<DeleteNodeResult>
{
    public DeleteNodeResponse()
    {
    }

    public DeleteNodeResponse(DeleteNodeResult result) : base(result)
    {
    }
}

public class DeleteChildNodesResponse : WebBatchResponse<DeleteNodeResult>
{
}

public class ExecuteNodeCommandsResponse : WebResponse<ExecuteNodeCommandsResult>
{
    public ExecuteNodeCommandsResponse()
    {
    }

    public ExecuteNodeCommandsResponse(string id, IEnumerable<NodeArgument> outputArguments)
        : base(new ExecuteNodeCommandsResult(id, outputArguments))
    {
    }
}

public class ReadNodeResponse : WebResponse<ReadNodeResult>
{
    public ReadNodeResponse()
    {
    }

    public ReadNodeResponse(ReadNode node) : base(new ReadNodeResult(node))
    {
    }
}

public class ReadChildNodesResponse : WebResponse<ReadChildNodesResult>
{
    public ReadChildNodesResponse()
    {
    }

    public ReadChildNodesResponse(ReadChildNodesResult result) : base(result)
    {
    }
}

public class ReadNodeValueResponse : WebResponse<ReadNodeValueResult>
{
    public ReadNodeValueResponse()
    {
    }

    public ReadNodeValueResponse(WebError error) : base(error)
    {
    }

    public ReadNodeValueResponse(ReadNodeValueResult result) : base(result)
    {
    }

    public ReadNodeValueResponse(string id, NodeValue value) : base(new ReadNodeValueResult(id, value))
    {
    }
}

public class UpdateNodeResponse : WebResponse<UpdateNodeResult>
{
    public UpdateNodeResponse()
    {
    }

    public UpdateNodeResponse(UpdateNodeResult result) : base(result)
    {
    }
}

public class WriteNodeValueResponse : WebResponse<WriteNodeValueResult>
{
    public WriteNodeValueResponse()
    {
    }

    public WriteNodeValueResponse(string id, CodabixNodeValueStatus? status, object? clientRef)
        : base(new WriteNodeValueResult(id, status, clientRef))
    {
    }
}
