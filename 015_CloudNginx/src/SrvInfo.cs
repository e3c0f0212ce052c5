/*
 * Loads HTTP server settings from httpsrv.ini into static fields once, when the class is first
 * used, so every instance exposes the same values. The constructor looks up each extension in
 * sppexts as an ini key, which fills AppHandleExt index for index.
 */
using System;

namespace Cloud.Nginx
{
    public class SrvInfo
    {
        static iniAns httpsrvini = new iniAns("httpsrv.ini");

        static String WWW_ROOT = httpsrvini.ValueOf("wwwroot");

        static String NO_PAGE = httpsrvini.ValueOf("nopage");

        static String DEFAULT_PAGE = httpsrvini.ValueOf("defaultpage");

        static String WRONG_REQUEST_PAGE = httpsrvini.ValueOf("wrongrequest");

        static String CACHE_DIR = httpsrvini.ValueOf("cachedir");

        static String[] SPP_EXTS = httpsrvini.ValueOf("sppexts").Split(',');

        /// <summary>
        /// Sized from SPP_EXTS, which static initializers set first because they run in textual
        /// order.
        /// </summary>
        static String[] APP_HANDLE_EXT = new String[SPP_EXTS.Length];

        public SrvInfo()
        {
            Console.WriteLine("Loading Server Infomation...");
            for (int i = 0; i < sppexts.Length; i++)
            {
                AppHandleExt[i] = httpsrvini.ValueOf(sppexts[i]);
            }
        }

        public String wwwroot
        {
            get { return WWW_ROOT; }
            set
            {
                // Setting this through any instance changes the web root for all instances.
                WWW_ROOT = value;
            }
        }

        public String nopage
        {
            get { return NO_PAGE; }
        }

        public String defaultpage
        {
            get { return DEFAULT_PAGE; }
        }

        public String wrongrequestpage
        {
            get { return WRONG_REQUEST_PAGE; }
        }

        public String cacheDIR
        {
            get { return CACHE_DIR; }
        }

        public String[] sppexts
        {
            get { return SPP_EXTS; }
        }

        public String[] AppHandleExt
        {
            get { return APP_HANDLE_EXT; }
        }
    }
}
