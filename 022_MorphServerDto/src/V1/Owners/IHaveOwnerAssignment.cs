/*
 * Marks request types that carry an owner assignment, exposed through a getter only.
 */
namespace Morph.Server.Dto.V1.Owners;

public interface IHaveOwnerAssignment
{	
	OwnerAssignmentDto Owner { get; }
}
