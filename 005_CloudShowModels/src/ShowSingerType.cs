/*
 * Pairs a singer-type ID with its name. Both setters store the value without raising a change
 * notification, and the protected fields let subclasses set them directly.
 */
using System;
using Common.com;

namespace Cloud.ShowModels
{
    public class ShowSingerType:BaseModel
    {
        protected int singerType_Id;
        protected string singerType_Name;


        public int SingerType_Id
        {
            get{
                return singerType_Id;
                }
            set
            {
                singerType_Id = value;
            }
        }
        public string SingerType_Name
        {
            get {
                return singerType_Name;
            }
            set
            {
                singerType_Name = value;
            }
        }

        protected override string[] ValidatedProperties()
        {
            throw new NotImplementedException();
        }

        protected override string GetValidationError(string propertyName)
        {
            throw new NotImplementedException();
        }
    }
}
