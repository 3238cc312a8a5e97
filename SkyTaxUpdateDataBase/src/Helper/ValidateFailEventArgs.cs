/*
 * Carries the message that MyDataColumn.Validate reports through its ValidateFail event; Msg is
 * set once in the constructor and read-only outside the class.
 */
using System;

namespace Sky.Tax.UpdateDataBase.Helper
{
    public class ValidateFailEventArgs : EventArgs
    {
        public string Msg
        {
            get { return _msg; }
            private set { _msg = value; }
        }
        private string _msg = "";

        public ValidateFailEventArgs(string msg)
        {
            _msg = msg;
        }
    }
}
