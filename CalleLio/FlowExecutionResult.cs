/*
 * Carries the outcome of a flow step: a success flag, an error code and a message, plus a generic
 * subclass that also carries a returned value.
 */
namespace CalleLio
{
    /// <summary>
    /// 执行流程结果，无返回值
    /// </summary>
    public class FlowExecutionResult
    {
        /// <summary>
        /// 流程执行成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; set; }

        private string _message;
        /// <summary>
        /// 错误信息，供提示使用
        /// </summary>
        public string Message
        {
            get
            {
                // Success defaults to false, so a new result with no message reads as failed and
                // returns the fixed fallback text. A successful result returns whatever was
                // stored, including null.
                if (!Success && string.IsNullOrWhiteSpace(_message))
                {
                    return "未知错误\r\n程序发生未知异常";
                }

                return _message;
            }
            set => _message = value;
        }
    }

    /// <summary>
    /// 执行流程结果,带返回值
    /// </summary>
    public class FlowExecutionResult<TContent> : FlowExecutionResult
    {
        public FlowExecutionResult()
        { }

        public FlowExecutionResult(TContent content)
        {
            Content = content;
        }
    
        /// <summary>
        /// 执行流程返回值
        /// </summary>
        public TContent Content { get; set; }
    }
}
