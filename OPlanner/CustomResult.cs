namespace OPlanner
{
    // The outcome of an action, with a message saying why it failed
    public class CustomResult
    {
        private bool success;
        private string message;

        /// <summary>
        /// Values are fixed at construction; nothing checks that Message is set when Success is
        /// false.
        /// </summary>
        public CustomResult(bool success, string message)
        {
            this.success = success;
            this.message = message;
        }

        public bool Success
        {
            get { return this.success; }
        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
