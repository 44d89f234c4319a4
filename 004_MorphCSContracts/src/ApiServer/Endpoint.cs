/*
 * Mutable data holders for an API endpoint: id, name and full URL, plus descriptors pairing an
 * HTTP method name with a module name.
 */
namespace Morph.CSContracts.ApiServer;

public class Endpoint {
	string id = string.Empty;
    string name = string.Empty;
    /// <summary>
    /// Empty array by default, so Handlers is never null unless a caller assigns null.
    /// </summary>
    EndpointHttpMethodHandlerDescriptor[] handlers = [];
    string fullUrl = string.Empty;

	public Endpoint() {

    }

	public string Id {
		get => id;
		set => id = value;
	}

    public string Name {
		get => name;
		set => name = value;
	}

    public EndpointHttpMethodHandlerDescriptor[] Handlers {
		get => handlers;
		set => handlers = value;
	}

	public string FullUrl {
		get => fullUrl;
		set => fullUrl = value;
	}
}

public class EndpointHttpMethodHandlerDescriptor {
	string method = string.Empty;
	string module = string.Empty;

	public EndpointHttpMethodHandlerDescriptor() {
    }

	public string Method {
		get => method;
		set => method = value;
	}

	public string Module {
		get => module;
		set => module = value;
	}
}
