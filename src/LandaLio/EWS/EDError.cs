/*
 * Records one error as message, numeric code and source, with code 0 and "Success" meaning no
 * error. The fields are private, so callers set them through the constructors or SetError, copy
 * them from another EDError, and read them only as the text GetError builds; ClearError restores
 * the success state.
 */
using System;

namespace LandaLio
{
    public class EDError
    {
        private string Message { get; set; }
        private int Code { get; set; }
        private string Source { get; set; }

        public EDError()
        {
            Message = "Success";
            Code = 0;
            Source = "";
        }

        public EDError(string msg, int code, string src)
        {
            Message = msg;
            Code = code;
            Source = src;
        }

        public EDError(EDError err)
        {
            Message = err.Message;
            Code = err.Code;
            Source = err.Source;
        }

        public void SetError(string msg, int code, string src)
        {
            Message = msg;
            Code = code;
            Source = src;
        }

        public void SetError(EDError err)
        {
            Message = err.Message;
            Code = err.Code;
            Source = err.Source;
        }

        public string GetError()
        {
            string error = "";

            // For message "Timeout", code 5, source "EWS" this gives three CRLF-separated lines:
            // MESSAGE: Timeout, CODE: 5, SOURCE: EWS.
            error = String.Format("MESSAGE: {0}\r\nCODE: {1}\r\nSOURCE: {2}", Message, Code, Source);

            return error;
        }

        public void ClearError()
        {
            Message = "Success";
            Code = 0;
            Source = "";
        }
    }
}
