/*
 * Carries the outcome of a call: a result code where 0 means success, a warning flag, a message, a
 * native code and text from the layer below, a row count and a returned value. Success, Error and
 * Canceled are all derived from the one code field, which ResultCode and Code both read and write.
 * The Text getter assembles a multi-line message and falls back to BelraRioErrorText for failures
 * that have no stored text. Factory methods copy the same six values out of a late-bound or
 * XBasicObject result, and a separate constructor turns an exception chain into a failure result.
 */
using System;
using System.Text;

namespace DrasaFen
{
    public class CallResult
    {
        protected int m_ResultCode;
        /// <summary>
        /// Affects only Error: a nonzero code with this flag set counts as neither Success nor
        /// Error.
        /// </summary>
        protected bool m_Warning;
        protected int m_NativeCode;
        protected int m_RowsAffected;
        protected object m_ReturnDataValue;

        // =========================================================================================
        public bool Success
        {
            // Any nonzero code makes this false, even one flagged as a warning.
            get { return (m_ResultCode == 0); }
        }


        public bool Warning
        {
            get { return m_Warning; }
            set { m_Warning = value; }
        }


        public bool Canceled
        {
            // Compares with the enum value 1166. The Warning flag plays no part.
            get { return m_ResultCode == (int)BelraRioErrorCode.Canceled; }
        }


        public bool Error
        {
            get { return ((m_ResultCode != 0) && (!m_Warning)); }
        }


        public int ResultCode
        {
            get { return m_ResultCode; }
            set { m_ResultCode = value; }
        }
        /// <summary>
        /// The same field as ResultCode under a second name.
        /// </summary>
        public int Code
        {
            get { return m_ResultCode; }
            set { m_ResultCode = value; }
        }


        public string Text
        {
            get
            {
                // A success with no stored text reports just "Success", with no trailing newline.
                // Every other path ends each line with a newline.
                if (ResultCode == 0)
                {
                    if (string.IsNullOrEmpty(m_Text) || m_Text.Length < 1)
                    {
                        return "Success";
                    }
                }
                StringBuilder TextBuilder = new StringBuilder();
                // Failures without stored text get the looked-up text for their code. A success
                // that does have text falls through to the else branch and prints that text.
                if (string.IsNullOrEmpty(m_Text) && (!Success))
                {
                    TextBuilder.AppendLine(BelraRioErrorText.LookUpText(Code));
                }
                else
                {
                    TextBuilder.AppendLine(m_Text);
                }
                // Example: code 2099, empty text, native code 5 and native text "x" give the
                // looked-up line, then "Native error code: 5", then "Native error text: x".
                if (m_NativeCode != 0)
                {
                    TextBuilder.AppendLine(string.Format("Native error code: {0}", NativeCode));
                }
                if (string.IsNullOrEmpty(NativeText) == false)
                {
                    TextBuilder.AppendLine(string.Format("Native error text: {0}", NativeText));
                }
                return TextBuilder.ToString();
            }
            // Null is stored as empty, so the getter only has to test for empty.
            set { m_Text = (string.IsNullOrEmpty(value)) ? string.Empty : value; }
        }
        protected string m_Text = string.Empty;

        public int NativeCode
        {
            get { return m_NativeCode; }
            set { m_NativeCode = value; }
        }


        protected string m_NativeText = string.Empty;
        public string NativeText
        {
            get { return (string.IsNullOrEmpty(m_NativeText)) ? "" : m_NativeText; }
            set { m_NativeText = (string.IsNullOrEmpty(value)) ? string.Empty : value; }
        }


        public int RowsAffected
        {
            get { return m_RowsAffected; }
            set { m_RowsAffected = value; }
        }


        public object ReturnDataValue
        {
            get { return m_ReturnDataValue; }
            set { m_ReturnDataValue = value; }
        }


        public static CallResult CreateFromXBasicCallResult(dynamic ResultIn)
        {
            CallResult Result = null;
            try
            {
                // Each member is read by late binding. A missing member or a value that cannot
                // convert raises RuntimeBinderException, which the handler below replaces with a
                // plain Exception that does not carry the original as its inner exception.
                int Code = (int)ResultIn.Code;
                string Text = ResultIn.Text;
                int NativeCode = (int)ResultIn.NativeCode;
                string NativeText = ResultIn.NativeText;
                int RowsAffected = (int)ResultIn.RowsAffected;
                object ReturnDataValue = ResultIn.ReturnDataValue;
                Result = new CallResult(Code, Text, NativeCode, NativeText, RowsAffected, ReturnDataValue);
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                throw new Exception("CallResult.CreateFromXBasicCallResult error extracting values from dynamic");
            }

            return Result;
        }


        public static CallResult CreateFromXBasicCallResult(A5DotNetReentry.XBasicObject ResultIn)
        {
            CallResult Result = null;
            try
            {
                // Convert turns null members into 0 or an empty string. Conversion failures such
                // as FormatException are not caught by the handler below and reach the caller
                // unchanged.
                int Code = Convert.ToInt32(ResultIn.GetMember("Code"));
                string Text = Convert.ToString(ResultIn.GetMember("Text"));
                int NativeCode = Convert.ToInt32(ResultIn.GetMember("NativeCode"));
                string NativeText = Convert.ToString(ResultIn.GetMember("NativeText"));
                int RowsAffected = Convert.ToInt32(ResultIn.GetMember("RowsAffected"));
                // Unlike the dynamic overload, this one keeps the return value only as its string
                // form.
                object ReturnDataValue = Convert.ToString(ResultIn.GetMember("ReturnDataValue"));
                Result = new CallResult(Code, Text, NativeCode, NativeText, RowsAffected, ReturnDataValue);
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                throw new Exception("CallResult.CreateFromXBasicCallResult error extracting values from XBasicObject");
            }
            return Result;
        }


        //* * * * * * * * * * * * * * * * * * * * * * * * * *
        // Constructors
        public CallResult(BelraRioErrorCode ResultCodeIn, bool LookUpText, int NativeCodeIn = 0, string NativeTextIn = null, int RowsAffectedIn = 0, object ReturnDataValueIn = null)
        {
            ResultCode = (int)ResultCodeIn;
            // With LookUpText false, Text stays empty, but the Text getter still falls back to the
            // lookup for a nonzero code.
            if (LookUpText)
            {
                this.Text = BelraRioErrorText.LookUpText((int)ResultCodeIn);
            }
            NativeCode = NativeCodeIn;
            NativeText = NativeTextIn;
            RowsAffected = RowsAffectedIn;
            ReturnDataValue = ReturnDataValueIn;
        }


        public CallResult(int ResultCodeIn, bool LookUpText, int NativeCodeIn = 0, string NativeTextIn = null, int RowsAffectedIn = 0, object ReturnDataValueIn = null)
        {
            ResultCode = ResultCodeIn;
            if (LookUpText)
            {
                this.Text = BelraRioErrorText.LookUpText(ResultCodeIn);
            }


            NativeCode = NativeCodeIn;
            NativeText = (string.IsNullOrEmpty(NativeTextIn)) ? "" : NativeTextIn;
            RowsAffected = RowsAffectedIn;
            ReturnDataValue = ReturnDataValueIn;
        }


        /// <summary>
        /// All-default arguments give code 0, which reads back as Success with the text "Success".
        /// </summary>
        public CallResult(int ResultCodeIn = 0, string TextIn = null, int NativeCodeIn = 0, string NativeTextIn = null, int RowsAffectedIn = 0, object ReturnDataValueIn = null)
        {
            ResultCode = ResultCodeIn;
            Text = (string.IsNullOrEmpty(TextIn)) ? "" : TextIn;
            NativeCode = NativeCodeIn;
            NativeText = (string.IsNullOrEmpty(NativeTextIn)) ? "" : NativeTextIn;
            RowsAffected = RowsAffectedIn;
            ReturnDataValue = ReturnDataValueIn;
        }


        public CallResult(Exception Ex)
        {
            // This constructor seems most appropriate when we catch an Exception error
            StringBuilder TextBuilder = new StringBuilder();
            // Walks from the outer exception inward, one message per line. For example, an outer
            // "load failed" wrapping "file missing" gives two lines.
            for (Exception CurrentException = Ex; CurrentException != null; CurrentException = CurrentException.InnerException)
            {

                TextBuilder.AppendLine(CurrentException.Message);
            }
            // The fixed code marks every exception-built result as a failure. RowsAffected and
            // ReturnDataValue keep their defaults of 0 and null.
            ResultCode = 1146;
            Text = BelraRioErrorText.LookUpText(ResultCode);

            // Can't use native code, it will be mistaken for native success
            NativeCode = -1;
            // The messages go into NativeText, so Text later prints the looked-up line, then
            // "Native error code: -1", then the messages.
            NativeText = TextBuilder.ToString();
        }
    }
}
