namespace Lorvobex.ViewBaseModule
{
    /// <summary>
    /// What the ShowMessage handler shows: a message, with an optional title, button text and
    /// image name.
    /// </summary>
    public class AlertInfo
    {
        public AlertInfo(string message) : this(null, message)
        {
        }

        public AlertInfo(string title = null, string message = null, string okMessage = null, string imageName = null)
        {
            Title = title;
            Message = message;
            OkMessage = okMessage;
            Image = imageName;
        }

        public string Title { get; }
        public string Message { get; }
        public string OkMessage { get; }
        public string Image { get; }
    }
}
