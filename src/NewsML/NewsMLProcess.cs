/*
 * Holds one NLM file name plus four paths read from app settings at construction, and passes them
 * to a NewsMLGen for either a create or a delete pass. Each do method builds a fresh NewsMLGen, so
 * no state carries over between a create and a delete on the same instance.
 */
using System.Configuration;
using ProcessSitecoreNLM.constants;
using log4net;

namespace ProcessSitecoreNLM.NewsML
{
    class NewsMLProcess
    {
        private static ILog log = LogManager.GetLogger(typeof(NewsMLProcess));

        private string nlmFileName = null;
        private string transformXSL = null;
        private string newsMLOutputDir = null;
        private string nlmInputDir = null;
        private string newsMLDropDir = null;

        public NewsMLProcess(string nlmFileName)
        {
            this.nlmFileName = nlmFileName;

            // All four settings are read once here; a missing key is passed on to NewsMLGen as
            // null.
            nlmInputDir = getConfigValue(Constants.NLM_INPUT_DIR);

            transformXSL = getConfigValue(Constants.NEWSMLXSL_PATH);
            
            newsMLOutputDir = getConfigValue(Constants.NEWSML_OUTPUT_DIR);
            
            newsMLDropDir = getConfigValue(Constants.NEWSML_DROP_DIR);
        }


        public void doProcessCreate()
        {
            NewsMLGen newsMLGen = new NewsMLGen(nlmInputDir, newsMLOutputDir, newsMLDropDir, nlmFileName, transformXSL);
            newsMLGen.doCreate();
        }

        public void doProcessDelete()
        {
            NewsMLGen newsMLGen = new NewsMLGen(nlmInputDir, newsMLOutputDir, newsMLDropDir, nlmFileName, transformXSL);
            newsMLGen.doDelete();
        }

        private string getConfigValue(string configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}
