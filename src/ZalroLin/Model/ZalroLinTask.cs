/*
 * Gives derived classes a protected NLog logger and an IDisposable implementation whose Dispose
 * does nothing.
 */
using NLog;
using System;
using System.Windows.Forms;

namespace ZalroLin.Model
{
    class ZalroLinTask : IDisposable
    {
        protected Logger logger = LogManager.GetCurrentClassLogger();

        public void Dispose()
        {
            
        }
    }
}
