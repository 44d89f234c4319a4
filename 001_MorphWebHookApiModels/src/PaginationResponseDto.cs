/*
 * List response that carries a pagination token alongside its items.
 */
namespace Morph.WebHook.ApiModels
{
    public class PaginationResponseDto<T>: ListResponseDto<T>
    {
        public string PaginationToken { get; set; }
    }
}
