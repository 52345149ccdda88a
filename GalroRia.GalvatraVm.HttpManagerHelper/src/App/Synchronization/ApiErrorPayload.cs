namespace App.Synchronization
{
    /// <summary>The web API's error reply.</summary>
    internal class ApiErrorPayload
    {
        public object Value { get; set; }
        public string Message { get; set; }
    }
}
