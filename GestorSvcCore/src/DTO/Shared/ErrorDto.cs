namespace GestorSvcCore.DTO.Shared
{
    /// <summary>
    /// Error returned by the API.
    /// </summary>
    public class ErrorDto<T>
    {
        public ErrorDto(T error)
        {
            Error = error;
        }

        public T Error { get; set; }
    }
}
