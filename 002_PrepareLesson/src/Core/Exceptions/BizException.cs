/*
 * Defines an exception type that carries only a message string.
 */
using System;

namespace PrepareLesson.Core.Exceptions
{
    class BizException : Exception
    {
        public BizException(string message) : base(message)
        {
        }
    }
}
