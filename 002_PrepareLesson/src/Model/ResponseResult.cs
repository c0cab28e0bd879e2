/*
 * Defines two response envelopes, one with a typed Body and one without, each carrying a status
 * code, a message and a success flag. BizSuccess combines the flag and the code and is true only
 * when Success is set and Code is 0. For example, Success true with Code 5 counts as a failure.
 */
using System;

namespace PrepareLesson.Model
{
    [Serializable]
    public class ResponseResult<T>    
    {
        public int Code { get; set; }
        /// <summary>
        /// 反馈信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 数据内容
        /// </summary>
        public T Body { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        public bool BizSuccess
        {
            get
            {
                return Success && Code == 0;
            }
        }
    }

    [Serializable]
    public class ResponseResult
    {
        public int Code { get; set; }
        /// <summary>
        /// 反馈信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        public bool BizSuccess
        {
            get
            {
                return Success && Code == 0;
            }
        }
    }
}
