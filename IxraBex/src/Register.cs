/*
 * Exposes a COM-visible registration call that passes thirteen string fields to a RegistrationForm
 * and returns its integer result. Logging goes through one ErrorHandler shared by every Register
 * instance. Set ErrorFile before any call that logs. FullLogging adds trace lines around the form
 * call.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;

namespace IxraBex
{
    public class Register
    {
        /// <summary>
        /// Because this is static, setting ErrorFile on any instance changes the log file for all
        /// instances.
        /// </summary>
        static ErrorHandler _ErrorObject = new ErrorHandler();

        string errorFile;
        private bool _fullLogging = false;
        public Register()
        {
            _fullLogging = false;
            
        }

        public string ErrorFile
        {
            get { return errorFile; }
            set { errorFile = value; _ErrorObject._filename = value; }
        }
        public bool FullLogging
        {
            get { return _fullLogging; }
            set { _fullLogging = value; }
        }

        [ComVisible(true)]
        public void TestError(string message)
        {
            _ErrorObject.LogError(message);
        }


        [ComVisible(true)]
        public int RegisterMe(string URL, string Account, string OneBillPlus, string Email, string Product, string ImportTypes, string Version, string DefaultView,
            string ContactName, string LastName, string ContactNumber, string Company, string Position)                        
        {
            try
            {
                if (_fullLogging)
                {
                    // Writes every argument, including the email and phone fields, to the log as
                    // plain text.
                    _ErrorObject.LogError("RegisterMe called: " + URL + ", " + Account + ", " + OneBillPlus + ", " + Email + ", " + Product + ", " + ImportTypes + ", " + Version + ", " + DefaultView + ", "
                        + ContactName + ", " + LastName + ", " + ContactNumber + ", " + Company + ", " + Position);
                }
                RegistrationForm myForm = new RegistrationForm(_ErrorObject);
                if (_fullLogging)
                {
                    _ErrorObject.LogError(" myForm.Register");
                }
                int retVal = myForm.Register(URL, Account, OneBillPlus, Email, Product, ImportTypes, Version, DefaultView,
                    ContactName, LastName, ContactNumber, Company, Position, _fullLogging);
                if (_fullLogging)
                {
                    _ErrorObject.LogError("RegisterMe: myForm.Register returned: " + retVal);
                }
                return retVal;
            }
            catch (Exception ex)
            {
                 // Logs the inner exception's message when there is one, otherwise the exception's
                 // own message, and returns 2 instead of rethrowing.
                 _ErrorObject.LogError("RegisterMe: " + (ex.InnerException ?? ex).Message);
                return 2;
            }
        }
        bool  CheckConnection()
        {
    WebClient client = new WebClient();
    try
    {
         // Returns true once the response stream opens. A WebException from a DNS, connection or
         // HTTP error yields false.
         using (client.OpenRead("http://www.google.com")){ return true; }
    }
    catch (WebException)
    {
        return false;
    }

        }
    }

    
    
}
