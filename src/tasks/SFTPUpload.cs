/*
 * Declares an empty class whose constructor does nothing and which holds no state.
 */
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.constants;
using ProcessSitecoreNLM.notification;
using log4net;

namespace ProcessSitecoreNLM.tasks
{
    class SFTPUpload
    {

        public SFTPUpload()
        {

        }
    }
}
