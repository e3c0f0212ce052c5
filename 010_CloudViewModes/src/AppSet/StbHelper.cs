/*
 * Imports the display themes fetched from the music theme service into local storage and then
 * raises a completion event whose sender is the boxed value false. A failure while fetching or
 * importing is logged and rethrown, so the event is raised only after every theme has been
 * imported.
 */
using System;
using System.Collections.Generic;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.DataAccess;
using Cloud.ShowModels.Json;
using Common.com;
using System.ServiceModel;


namespace Cloud.ViewModes.AppSet
{
    public class StbHelper : ViewModelBase
    {
        public event EventHandler EventArgsComplete;
        public void Import()
        {
            ImportTheme();
            if (EventArgsComplete != null)
            {
                // The sender is a boxed bool; false means a handler such as SetViewModel's counts
                // the completion without advancing progress.
                EventArgsComplete(false, new EventArgs());
            }
        }
        #region 导入主题
        /// <summary>
        /// 导入主题
        /// </summary>
        private void ImportTheme()
        {
            List<ShowMusicTheme> depottypelist = null;
            MusicThemeAccess msa = new MusicThemeAccess();
            try
            {
                depottypelist = msa.GetMusicShowTheme();
                // A null or empty theme list imports nothing and still counts as success.
                if (depottypelist != null && depottypelist.Count > 0)
                {
                    for (int i = 0; i < depottypelist.Count; i++)
                    {
                        msa.karaok_ImportShowTheme(depottypelist[i]);
                    }
                }
            }
            catch (Exception ex)
            { 
                ClassLoger.Error("CloudSetApp", "StbHelper3.ImportDepot()" + ex.Message);
                throw ex;
            }
          
        }
        #endregion
    }
}
