/*
 * Holds a selectable entry: ShowType stores Id, Name, No and a Checked flag, and each setter
 * raises a change with its own name. ShowStb extends it with a MusicType string.
 */
using System;
using Common.com;


namespace Cloud.ShowModels
{
    public class ShowType : BaseModel
    {
        private int _id;
        private string _name;
        private int no;
        private bool _checked;

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                base.OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                base.OnPropertyChanged("Name");
            }
        }

        public int No
        {
            get
            {
                return no;
            }
            set
            {
                no = value;
                base.OnPropertyChanged("No");
            }

        }

        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                base.OnPropertyChanged("Checked");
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

    public class ShowStb : ShowType
    {
        /// <summary>
        /// A public field, not a property, so it raises no notification, and WPF bindings, which
        /// target properties, cannot bind to it.
        /// </summary>
        public string MusicType;

        /// <summary>
        /// Only chains to the ShowType constructor, so MusicType starts as null.
        /// </summary>
        public ShowStb()
            : base()
        {
        }

    }
}
