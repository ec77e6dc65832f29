/*
 * Message-only exception, thrown by DualWebService when the OnComplete callback name fails
 * validation.
 */
using System;

namespace TELTATRO.WebServiceKit
{
    public class WebServiceException : Exception
    {
        public WebServiceException( string msg ) : base( msg )
        {
        }
    }

}
