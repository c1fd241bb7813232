/*
 * Backs an expression editor whose bound commands change a single expression string: one appends a
 * string parameter, one drops the last character and one empties it. The save command only
 * test-parses a copy of the text, with each "ADC" replaced by 1, and records the outcome in
 * StatusMessage and IsExpressionOk. Every property setter raises PropertyChanged, even when the
 * value is unchanged, so bound views refresh. Each command is built on the first read of its
 * property and then reused.
 */
using System;
using System.ComponentModel;
using MvvmFoundation.Wpf;

namespace Calvero.Model923.Diagnostics.Utilities
{
    public class EquationBuilder : INotifyPropertyChanged
    {
        private string _myExpression = "";
        /// <summary>
        /// A plain field, so changing it raises no PropertyChanged. It stays false until a save
        /// parses successfully, and a later failed save sets it back to false.
        /// </summary>
        public bool IsExpressionOk;

        private MathParser _myMathEvaluater;
        private string _statusMessage = "";

        private RelayCommand<Object> _addOperation;
        private RelayCommand _delOperation;

        /// <summary>
        /// The expression is assigned before the parser exists. Any PropertyChanged raised here
        /// reaches no one, because no handler can be attached yet.
        /// </summary>
        public EquationBuilder(string inputExpression)
        {
            MyExpression = inputExpression;
            MyMathEvaluater = new MathParser();
        }

        public string MyExpression
        {
            get
            {
                return _myExpression;
            }
            set
            {
                _myExpression = value;
                OnPropertyChanged("MyExpression");
            }
        }

        public MathParser MyMathEvaluater
        {
            get
            {
                return _myMathEvaluater;
            }
            set
            {
                _myMathEvaluater = value;
                OnPropertyChanged("MyMathEvaluater");
            }
        }

        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public RelayCommand<Object> AddOperation
        {
            get
            {
                if (_addOperation == null)
                {
                    // The parameter is cast with "as", so a non-string argument becomes null, and
                    // appending null leaves the text unchanged. For example, "ADC*" with parameter
                    // "2" becomes "ADC*2".
                    _addOperation = new RelayCommand<Object>(p =>
                                                                 {
                                                                     if (p == null)
                                                                     {
                                                                         return;
                                                                     }
                                                                     var myLocation = p as String;

                                                                     MyExpression += myLocation;
                                                                 });
                }
                return _addOperation;
            }
        }

        public RelayCommand DelOperation
        {
            get
            {
                if (_delOperation == null)
                {
                    _delOperation = new RelayCommand(() =>
                                                         {
                                                             // The null or empty check keeps Remove from being
                                                             // called with index -1.
                                                             if (!string.IsNullOrEmpty(MyExpression))
                                                             {
                                                                 // Removes exactly one character, so "ADC+12" becomes
                                                                 // "ADC+1". Multi-character pieces added earlier are
                                                                 // deleted one character at a time.
                                                                 MyExpression = MyExpression.Remove(MyExpression.Length - 1);
                                                             }
                                                         });
                }
                return _delOperation;
            }
        }

        private RelayCommand _clrOperation;

        public RelayCommand ClrOperation
        {
            get
            {
                if (_clrOperation == null)
                {
                    _clrOperation = new RelayCommand(() => { MyExpression = ""; });
                }
                return _clrOperation;
            }
        }

        private RelayCommand _saveExpressionCommand;

        public RelayCommand SaveExpressionCommand
        {
            get
            {
                if (_saveExpressionCommand == null)
                {
                    _saveExpressionCommand = new RelayCommand(() =>
                                                                  {
                                                                      //Set ADC command test number to 1
                                                                      string evalMyExpression =
                                                                          MyExpression.Replace("ADC", "1");

                                                                      // Only the substituted copy is parsed, and
                                                                      // MyExpression keeps "ADC". For example, "ADC*2+3"
                                                                      // is checked as "1*2+3". Beyond the status message
                                                                      // and flag, nothing is stored here.
                                                                      try
                                                                      {
                                                                          MyMathEvaluater.Parse(evalMyExpression, true);
                                                                          StatusMessage = "Save Complete";
                                                                          IsExpressionOk = true;
                                                                      }
                                                                      catch (Exception oops)
                                                                      {
                                                                          // Any exception from Parse ends up here, and its
                                                                          // message becomes the text shown to the user.
                                                                          StatusMessage = oops.Message;
                                                                          IsExpressionOk = false;
                                                                      }
                                                                  }
                                                              );
                }
                return _saveExpressionCommand;
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Keeps the compiler-generated delegate field out of serialization, so subscribed handlers
        /// are not serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
