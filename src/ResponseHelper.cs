using Newtonsoft.Json.Linq;

public static class ResponseHelper
{
    /// <summary>
    /// True when the server's reply says "success": true; a missing reply or field is a failure.
    /// </summary>
    public static bool IsSuccess(JObject response)
    {
        return response?.Value<bool?>("success") == true;
    }
}
