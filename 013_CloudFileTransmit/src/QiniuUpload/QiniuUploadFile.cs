/*
 * Uploads a local file to Qiniu storage and returns its download URL, or an empty string on any
 * failure. ShowToken first asks the music upload endpoint for a key, token and download URL for
 * the file's name, giving null unless the reply code is 1. upload then hands these to a resumable
 * uploader and returns the URL only when its reply code is 200. Exceptions are logged, not thrown.
 */
using System;
using System.IO;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using Qiniu.IO.Model;

namespace Cloud.FileTransmit.QiniuUpload
{
    public class QiniuUploadFile
    {
        public string upload(string localfile)
        {
            try{

                var key = ShowToken(Path.GetFileName(localfile));

                if (key != null)
                {
                    var qr = new Qiniu.IO.ResumableUploader(false,ChunkUnit.U1024K); //不覆盖，每片1024K
                    // Path handed to the uploader: a .txt file in the application base directory,
                    // named after the key without its extension.
                    string fileName =Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                  Path.GetFileNameWithoutExtension(key.skey) + ".txt");
                    int Objerrortimes = 3; //允许失败三次
                    if (qr.UploadFile_Muisc(localfile, key.skey, key.token, fileName, Objerrortimes).RefCode == 200) //对服 务器操作失败视为错误
                    {
                        return key.FileDownUrl;
                    }
                }
            }
            catch(Exception ee)
            {
                ClassLoger.Error("QiniuUploadFile", "upload", ee.Message);
            }

            return "";
        }

        private QiniuUploadKey ShowToken(string filename)
        {
            string p2;
            p2 = "op=uploadqiniutoken&name=" + filename;

            JsonT<QiniuUploadKey> value =
                JsonHelper.DeserializeObject<JsonT<QiniuUploadKey>>(
                    HttpUtils.Ins.GET(EndPoint.UploadMusicAddress, p2, 5000, null));
            if (value.code == 1)
            {
                return value.result;
            }
            return null;
        }


    }
}
