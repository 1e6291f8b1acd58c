/*
 * Models that notify when their properties change, with optional validation layered on top.
 * SetProperty compares the old and new value with the default equality comparer, assigns the
 * field, runs the callback and raises PropertyChanged. The validatable subclass overrides
 * OnPropertyChanged so that, once StartValidation has run, any property change except Error reruns
 * every registered validator and child. Results are kept per name and joined into Error.
 * Validators and children should be registered before StartValidation, because only then does
 * ValidateOnce see them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace at2.DotNet
{
    public interface INamed
    {
        string Name { get; set; }
    }

    /// <summary>
    /// An object that proposes the address it is kept under in the PersistentPageTable.
    /// </summary>
    public interface IProposesPersistentAdress
    {
        string ProposedPersistentAdress { get; }
    }

    /// <summary>
    /// Change-notifying model; every change passes through OnPropertyChanged. A PropertyName of "*" means all.
    /// </summary>
    [DataContract]
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void RaisePropertyChanged([CallerMemberName] string pName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(pName));
        }

        protected bool SetProperty<T>(ref T pField, T pValue, [CallerMemberName] string pName = null)
        {
            // The cast picks the (old, new) overload, since a bare null would be ambiguous between
            // the two delegate types.
            return SetProperty(ref pField, pValue, (Action<T, T>)null, pName);
        }

        protected bool SetProperty<T>(ref T pField, T pValue, Action pOnChanged, [CallerMemberName] string pName = null)
        {
            return SetProperty(ref pField, pValue, (T o, T n) => pOnChanged?.Invoke(), pName);
        }

        /// <summary>
        /// Assigns and notifies when the value differs; the callback gets (old, new) before the notification.
        /// </summary>
        protected bool SetProperty<T>(ref T pField, T pValue, Action<T, T> pOnChanged, [CallerMemberName] string pName = null)
        {
            // Equal values change nothing: setting 5 over 5 assigns nothing, calls no callback,
            // raises no event and returns false.
            if (EqualityComparer<T>.Default.Equals(pField, pValue))
                return false;
            T lOld = pField;
            pField = pValue;
            // The callback runs before the notification, so handlers already see its side effects.
            pOnChanged?.Invoke(lOld, pValue);
            RaisePropertyChanged(pName);
            return true;
        }
    }

    /// <summary>
    /// Model with registered validations. Once started, every change validates again; Error holds all messages.
    /// </summary>
    [DataContract]
    public class ModelValidatableBase : ModelBase, IDataErrorInfo
    {
        public const string REQUIRED = "*";

        /// <summary>
        /// These dictionaries are created on first use through the properties below.
        /// </summary>
        Dictionary<string, Func<string>> _Validators;
        Dictionary<string, ModelValidatableBase> _Children;
        Dictionary<string, string> _Errors;
        bool _ValidationStarted, _Validating;

        Dictionary<string, Func<string>> Validators => _Validators ??= new Dictionary<string, Func<string>>();
        Dictionary<string, ModelValidatableBase> Children => _Children ??= new Dictionary<string, ModelValidatableBase>();
        Dictionary<string, string> Errors => _Errors ??= new Dictionary<string, string>();

        /// <summary>
        /// Distinct folds repeated messages. Two properties both marked "*" yield a single "*"
        /// line, and null or empty entries are skipped.
        /// </summary>
        public string Error => string.Join(Environment.NewLine, Errors.Values.Where(p => !string.IsNullOrEmpty(p)).Distinct());

        /// <summary>
        /// A name with no stored error, registered or not, reads as null, meaning valid.
        /// </summary>
        public string this[string pName] => Errors.TryGetValue(pName, out string lError) ? lError : null;

        protected void RegisterValidatableProperty(string pName, Func<string> pValidator)
        {
            Validators[pName] = pValidator;
        }

        protected void RegisterValidatableChild(string pName, ModelValidatableBase pChild)
        {
            Children[pName] = pChild;
            // Runs the parent's validation only when the child reports a change of its Error.
            pChild.PropertyChanged += (s, e) => { if (_ValidationStarted && e.PropertyName == nameof(Error)) ValidateOnce(); };
        }

        /// <summary>
        /// null when ok, else the "required" mark.
        /// </summary>
        protected string BooleanValidation(bool pOk)
        {
            return pOk ? null : REQUIRED;
        }

        protected void SetPropertyError(string pName, string pError)
        {
            // An unchanged error raises no events, which keeps validation from looping through
            // change notifications.
            if (this[pName] == pError)
                return;
            Errors[pName] = pError;
            RaisePropertyChanged(nameof(Error));
            // a bound property's error is read again when the property notifies
            RaisePropertyChanged(pName);
        }

        public void ValidateOnce()
        {
            if (_Validating)
                return;
            // SetPropertyError raises PropertyChanged, which would call ValidateOnce again. This
            // flag turns that nested call into a no-op.
            _Validating = true;
            try { OnValidateOnce(); }
            finally { _Validating = false; }
        }

        protected virtual void OnValidateOnce()
        {
            // The snapshot lets a validator register further validators without breaking the
            // enumeration.
            foreach (KeyValuePair<string, Func<string>> lPair in Validators.ToList())
                SetPropertyError(lPair.Key, lPair.Value());
            foreach (KeyValuePair<string, ModelValidatableBase> lPair in Children.ToList())
            {
                lPair.Value.ValidateOnce();
                // An empty child error is stored as null so it compares equal to the "no error"
                // state.
                SetPropertyError(lPair.Key, string.IsNullOrEmpty(lPair.Value.Error) ? null : lPair.Value.Error);
            }
        }

        public void StartValidation()
        {
            // The flag is set before validating, and children are started first, so their Error is
            // current when this model reads it.
            _ValidationStarted = true;
            OnStartValidation();
            ValidateOnce();
        }

        protected virtual void OnStartValidation()
        {
            foreach (ModelValidatableBase lChild in Children.Values)
                lChild.StartValidation();
        }

        public void StopValidation()
        {
            _ValidationStarted = false;
            OnStopValidation();
        }

        protected virtual void OnStopValidation()
        {
            foreach (ModelValidatableBase lChild in Children.Values)
                lChild.StopValidation();
        }

        public void ClearValidationResults()
        {
            // Clearing raises only the Error change. Since OnPropertyChanged ignores that name,
            // clearing does not trigger a new validation.
            Errors.Clear();
            OnClearValidationResults();
            RaisePropertyChanged(nameof(Error));
        }

        protected virtual void OnClearValidationResults()
        {
            foreach (ModelValidatableBase lChild in Children.Values)
                lChild.ClearValidationResults();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Error is excluded because SetPropertyError raises it during validation.
            if (_ValidationStarted && e.PropertyName != nameof(Error))
                ValidateOnce();
        }
    }
}
