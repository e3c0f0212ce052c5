/*
 * Uploads locally stored media click records, stamped with the store ID that the dog name resolves
 * to. It returns 0 only when the dog name is empty. Otherwise it returns 1, even if the store
 * lookup fails or uploads throw.
 */
using System;
using System.Collections.Generic;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels.local;

namespace Cloud.ViewModes.ViewService
{
    public class MediaClickViewModel
    {
        private static MediaClickViewModel _instance;
        public static MediaClickViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MediaClickViewModel();
                }
                return _instance;
            }
        }

        MusicAccess _musicAcc = new MusicAccess();
        MediasAccess _mediaAcc = new MediasAccess();

        public int UploadData()
        {
            string dogname = Common.com.Utils.DogName;
            if (String.IsNullOrEmpty(dogname))
            {
                return 0;
            }
            Cloud.ShowModels.Json.KtvInfo kinfo = Cloud.DataAccess.ThunderAccess.GetKtvInfoByDog(dogname);
            // Without store info or a positive StoreId, nothing is uploaded, yet the method still
            // returns 1.
            if (null != kinfo && kinfo.StoreId > 0)
            {
                Dictionary<int, MediaClick> temp = _mediaAcc.GetMediaOrderList();
                foreach (int xid in temp.Keys)
                {
                    // Each record has its own try, so one failed upload does not stop the rest.
                    // Failures are not reported.
                    try
                    {
                        MediaClick mc = temp[xid];
                        // Every record is given the resolved store ID before it is sent.
                        mc.click_ktvid = kinfo.StoreId;
                        _musicAcc.UploadMediaClick(mc, dogname);
                    }
                    catch { }
                }
            }
            return 1;
        }
    }
}
