using Genetec.Sdk.Workspace.Pages;
using PririLio.CameraReport;
using PririLio.ui;

namespace PririLio
{
    /// <summary>
    /// The module the host's clients load: the report page in the operator client, the role's
    /// camera configuration page in the configuration client.
    /// </summary>
    public class IxdalinObjectSearchClient : Module
    {
        private Page m_page;

        public override void Load()
        {
            if (Workspace.ClientType == ClientType.OperatorClient)
            {
                m_page = new SearchReportPage();
                Workspace.Register(m_page);
            }
            else if (Workspace.ClientType == ClientType.ConfigurationClient)
            {
                var cfgPage = new CfgPage();
                Workspace.Register(cfgPage);
                cfgPage.InitTree();
                m_page = cfgPage;
            }
        }

        public override void Unload()
        {
            if (m_page != null)
            {
                Workspace.Unregister(m_page);
                m_page = null;
            }
        }
    }
}
