/*
 * Passes each member straight to a COM automation server created from the given ProgID. The field
 * is dynamic, so every call is bound at run time, and a misnamed member or a wrong argument type
 * fails only when it is called.
 */
using Microsoft.VisualBasic;

namespace Belveza.Runtime.Wrappers.ELO
{
    /// <summary>
    /// Wraps the ELO client's automation server; every member is passed straight on, late bound.
    /// </summary>
    public class ELOAutomationObject
    {
        private readonly dynamic m_server;

        public ELOAutomationObject(string progId)
        {
            m_server = Interaction.CreateObject(progId);
        }

        public string ActivePostFile
        {
            get { return m_server.ActivePostFile; }
        }

        public string ObjShort
        {
            // There is no getter; the value can only be sent to the server.
            set { m_server.ObjShort = value; }
        }

        public int PrepareObjectEx(int objectId, int postboxLine, int mode)
        {
            return m_server.PrepareObjectEx(objectId, postboxLine, mode);
        }

        public void AddPostboxFile(string fileName)
        {
            m_server.AddPostboxFile(fileName);
        }

        public void UnselectAllPostBoxLines()
        {
            m_server.UnselectAllPostBoxLines();
        }

        public void UpdatePostboxEx(int mode, int postboxLine)
        {
            m_server.UpdatePostboxEx(mode, postboxLine);
        }
    }
}
