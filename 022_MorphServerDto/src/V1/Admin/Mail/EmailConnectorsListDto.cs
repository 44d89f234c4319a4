namespace Morph.Server.Dto.V1.Admin.Mail;

public sealed class EmailConnectorsListDto
{
    public EmailConnectorDescriptorDto[] Connectors { get; set; }
}
