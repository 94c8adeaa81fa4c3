using System;
using System.Windows.Forms;
using Welralin.AUtils;

namespace Welralin.ATapiLib
{
    /// <summary>
    /// Asynchronous Tapi request, tracked until its completion.
    /// </summary>
    public class CTapiRequest
    {
        #region private data members

        private const int REQUEST_TIMEOUT = 60000;
        private CLog log;

        /// <summary>
        /// Identifier supplied by the caller; it is only read back through RequestID and written
        /// into log entries.
        /// </summary>
        private uint m_requestID;
        private LineErr m_result;
        /// <summary>
        /// Start and completion times are recorded here but never read within this class.
        /// </summary>
        private DateTime m_startTime, m_complTime;
        /// <summary>
        /// Set only by CompleteRequest; WaitToComplete polls this flag to decide when to return.
        /// </summary>
        private bool m_bCompleted;

        #endregion

        #region public properties

        public uint RequestID
        {
            get{ return m_requestID; }
        }

        #endregion

        #region public methods

        public CTapiRequest(CTapiAppl tapiAppl, uint reqID)
        {
            this.log = tapiAppl.log;
            log.Entry(CLog.TraceLevel.Info, "Creating CTapiRequest instance for ID [" + reqID + "]");
            
            m_requestID = reqID;
            m_startTime = DateTime.Now;
            m_bCompleted = false;
        }

        /// <summary>
        /// Stores the result and marks the request done, which ends any WaitToComplete loop; a
        /// second call overwrites the stored result and time.
        /// </summary>
        public void CompleteRequest(LineErr result)
        {
            log.Entry(CLog.TraceLevel.Info, "Completing request with ID [" + m_requestID + "]");
            
            m_result = result;
            m_complTime = DateTime.Now;
            m_bCompleted = true;
                
        }

        public bool IsCompleted()
        {
            return m_bCompleted;
        }

        public LineErr WaitToComplete()
        {
            log.Entry(CLog.TraceLevel.Info, "Waiting for completion of request ID [" + m_requestID + "]");

            // Spins until CompleteRequest sets the flag; while a Windows Forms message loop runs,
            // DoEvents pumps pending messages each pass so handlers on this thread can deliver the
            // completion.
            while( !m_bCompleted )
            {
                try 
                { 
                    if ( Application.MessageLoop ) Application.DoEvents(); 
                }
                catch (Exception e)
                {
                    // A failure while pumping messages is logged and the wait keeps going.
                    log.Exception(e);
                }
            }

            log.Entry(CLog.TraceLevel.Info, "Request ID [" + m_requestID + "] completed, returning from wait.");

            // Returns the result from the latest CompleteRequest call.
            return m_result;
        }
        #endregion
    }
}
