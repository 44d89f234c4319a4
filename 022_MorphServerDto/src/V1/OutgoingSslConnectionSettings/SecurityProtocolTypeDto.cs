namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings;

public enum SecurityProtocolTypeDto
{
    Ssl30,
    Tls10,
    Tls11
}
