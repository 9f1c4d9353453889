namespace UltimateServerControl.Core.Commands
{
    public class Result
    {
        private Result(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }
        public string Message { get; }

        public static Result Successful(string message)
        {
            return new Result(true, message);
        }

        public static Result Failed(string message)
        {
            return new Result(false, message);
        }
    }
}
