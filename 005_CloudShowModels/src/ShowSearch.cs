/*
 * Holds a single search text. SearchText stores the value without raising a change notification,
 * so a bound view sees updates only when it re-reads the property.
 */
using System;
using Common.com;

namespace Cloud.ShowModels
{
    public class ShowSearch : BaseModel
    {
        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value; }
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
