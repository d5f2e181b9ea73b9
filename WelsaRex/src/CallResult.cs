/*
 * Carries the outcome of an operation: a result code, message text, an optional native code and
 * native text from a lower layer, a row count and a returned value. A code of zero means success.
 * The Text getter builds a display string from the stored text followed by lines for the native
 * code and native text. Instances come from one of three sources: the general constructor, a
 * dynamic object read by CreateFromXBasicCallResult, or an exception. An exception's message chain
 * and stack trace go into NativeText under the unexpected-error code.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace WelsaRex
{
    [DataContract]
    public class CallResult
    {
        /// <summary>
        /// Shared by ResultCode and Code, which read and write the same field.
        /// </summary>
        protected int    m_ResultCode;
        // The stored text goes into the data contract under the name Text, not the decorated text
        // that the property shows, so a round trip does not repeat the native lines.
        [DataMember(Name = "Text")]
        protected String m_Text   = String.Empty;
        protected bool   m_Warning;
        protected int    m_NativeCode;
        protected String m_NativeText = String.Empty;
        protected int    m_RowsAffected;
        protected object m_ReturnDataValue;


        [DataMember]
        public virtual bool Warning
        {
            get { return m_Warning;  }
            set { m_Warning = value; }
        }
        [DataMember]
        public virtual int ResultCode
        {
            get { return m_ResultCode; }
            set { m_ResultCode = value; }
        }
        public String  Text 
        {
            get
            {
                // The literal "Success" is returned only when the code is zero and no text was
                // stored. A zero code with stored text returns that text with its native lines, as
                // below.
                if
                (
                    ResultCode == 0
                    && 
                    (
                      String.IsNullOrEmpty(m_Text)
                      ||
                      m_Text.Length < 1
                    )
                )
                {
                    return "Success";
                }
                
                var TextResult = new StringBuilder();

                // AppendLine always ends the stored text with a newline, even when that text is
                // empty. Example: code 5, text "Failed", native code 12 and no native text give
                // "Failed", a newline, "Native error code: 12" and a newline.
                TextResult.AppendLine(m_Text);

                if (m_NativeCode != 0)
                {
                    TextResult.AppendLine
                    (
                       string.Format("Native error code: {0}", NativeCode)
                    );
                }

                if (!string.IsNullOrEmpty(NativeText))
                {
                    TextResult.AppendLine
                    (
                       string.Format("Native error text: {0}", NativeText)
                    );
                }

                return TextResult.ToString();
            } 
            set
            {
                // Null and empty both store an empty string, so the getter's success check sees no
                // text.
                m_Text = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        [DataMember]
        public int NativeCode 
        {
            get { return m_NativeCode; } 
            set { m_NativeCode = value; }
        }
        [DataMember]
        public String NativeText
        {
            get
            {
                if (String.IsNullOrEmpty(m_NativeText))
                {
                    return "";
                }

                return m_NativeText;
            }
            set 
            {
                m_NativeText = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        [DataMember]
        public int RowsAffected    
        {
            get { return m_RowsAffected; }
            set { m_RowsAffected = value; }
        }
        [DataMember]
        public object ReturnDataValue
        {
            get { return m_ReturnDataValue; }
            set { m_ReturnDataValue = value; }
        }
        public virtual bool Success   { get { return m_ResultCode == 0;  } }
        public virtual bool Canceled  { get { return m_ResultCode == BelraRioErrorCode.Canceled; } }
        /// <summary>
        /// Warning only matters here. A nonzero code with Warning set is not an Error, yet Success
        /// stays false.
        /// </summary>
        public virtual bool Error     { get { return m_ResultCode != 0 && !m_Warning; } }

        public virtual int Code
        {
            get { return m_ResultCode; }
            set { m_ResultCode = value; }
        }

        public virtual string MessageToDisplay
        {
            get { return Text; }
        }
        
        /// <summary>
        /// Reads Code, Text, NativeCode, NativeText, RowsAffected and ReturnDataValue from any
        /// object at run time. A missing member, or a conversion the binder rejects, raises
        /// RuntimeBinderException. That exception is replaced by a plain Exception that does not
        /// carry it as an inner exception. Warning is not copied, so it stays false.
        /// </summary>
        static public CallResult CreateFromXBasicCallResult(dynamic ResultIn)
        {
            CallResult Result = null;
            try
            {
                Result =
                    new CallResult
                    (
                        (int)ResultIn.Code,
                        (string)ResultIn.Text,
                        (int)ResultIn.NativeCode,
                        (string)ResultIn.NativeText,
                        (int)ResultIn.RowsAffected,
                        ResultIn.ReturnDataValue
                    );
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                throw new Exception("CallResult.CreateFromXBasicCallResult error extracting values from dynamic");
            }
            
            return Result;
        }

        public CallResult
        (
            int    ResultCodeIn   = 0,
            String TextIn         = null,
            int    NativeCodeIn   = 0,
            String NativeTextIn   = null,
            int    RowsAffectedIn = 0,
            object ReturnDataValueIn = null
        ) 
        {
            ResultCode      = ResultCodeIn;
            Text            = String.IsNullOrEmpty(TextIn) ? "" : TextIn;
            NativeCode      = NativeCodeIn;
            NativeText      = String.IsNullOrEmpty(NativeTextIn) ? "" : NativeTextIn;
            RowsAffected     = RowsAffectedIn;
            ReturnDataValue  = ReturnDataValueIn;
        }

        /// <summary>
        /// An unexpected error (code 4100) with the given text.
        /// </summary>
        public CallResult(String TextIn) : this(BelraRioErrorCode.Unexpected, TextIn)
        {
        }

        /// <summary>
        /// Wraps an exception as the exception constructor does, with the given text.
        /// </summary>
        public CallResult(String TextIn, Exception Ex) : this(Ex)
        {
            // Replaces only the fixed "Unexpected exception" text. The code, native code and stack
            // trace set by the exception constructor remain.
            Text = TextIn;
        }

        public CallResult(Exception Ex)
        {
            var StackTrace = new StringBuilder();

            // Messages are collected from the outermost exception inward through InnerException,
            // one per line. Only the outermost exception's stack trace is added after them. A null
            // Ex skips both, leaving NativeText empty while the code is still the unexpected one.
            for (var ExLevel=Ex; ExLevel!=null; ExLevel=ExLevel.InnerException)
            {
                StackTrace.AppendLine(ExLevel.Message);
            }

            if (Ex != null)
            {
                StackTrace.AppendLine();
                StackTrace.AppendLine("Stack Trace");
                StackTrace.AppendLine("====================================");
                StackTrace.AppendLine(Ex.StackTrace);
            }

            ResultCode      = BelraRioErrorCode.Unexpected;
            Text           = "Unexpected exception";
            // NativeCode -1 is nonzero, so Text shows "Unexpected exception" followed by "Native
            // error code: -1" and then the collected messages and stack trace.
            NativeCode      = -1;
            NativeText      = StackTrace.ToString();
        }
    }
}
