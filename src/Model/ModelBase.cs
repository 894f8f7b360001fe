/*
 * Base model that runs NHibernate Validator over the whole object each time a property's error is
 * queried through the indexer, returns that property's first message, and refreshes IsValid with a
 * change notification.
 */
using System.ComponentModel;
using System.Linq;
using NHibernate.Validator.Engine;

namespace SelriVan.Model
{
    public class ModelBase: INotifyPropertyChanged, IDataErrorInfo
    {
        #region Constructors

        #endregion
        #region Properties
        /// <summary>
        /// Stays false, the bool default, until the indexer is first queried.
        /// </summary>
        private bool _isValid;
        public virtual bool IsValid { get { return _isValid; }}
        #endregion
        #region Implementation of IDataErrorInfo

        public virtual string this[string columnName]
        {
            get
            {
                // IsValid reflects the whole object: it is false while any field breaks a
                // constraint, whichever field was queried.
                _isValid = new ValidatorEngine().Validate(this).Length == 0;
                // Picks the first message for the queried property; null when it has none.
                var result = new ValidatorEngine().Validate(this)
                    .Where(x => x.PropertyName == columnName).Select(x => x.Message).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(result))
                {
                    _isValid = false;                   
                }
                // Raised on every query, so anything bound to IsValid rereads it after each
                // validation.
                OnPropertyChanged("IsValid");
                return result;
            }
        }

        public virtual string Error
        {
            // Object-level errors are never reported here, only through IsValid.
            get { return string.Empty; }
        }
        #endregion
        #region Implementation of INotifyPropertyChanged
        public virtual event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Methods
        protected virtual void OnPropertyChanged(string name)
        {
            // Copying to a local means a handler removed after the null check cannot cause a null
            // invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }
}
