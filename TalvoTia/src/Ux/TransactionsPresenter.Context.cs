using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using TalvoTia.ViewModel;

namespace TalvoTia.Ux
{
    public partial class TransactionsPresenter : AbsoluteLayout, Presenter, LocalizableElement
    {
        public class Context : ShimmerContext, INotifyPropertyChanged
        {
            private bool isLoading;
            public bool IsLoading
            {
                get => isLoading;
                set
                {
                    if (isLoading != value)
                    {
                        isLoading = value;
                        OnPropertyChanged();
                    }
                }
            }

            private Command disposeCommand;
            public Command DisposeCommand
            {
                get => disposeCommand;
                set
                {
                    if (!Equals(disposeCommand, value))
                    {
                        disposeCommand = value;
                        OnPropertyChanged();
                    }
                }
            }

            private State currentState;
            public State CurrentState
            {
                get => currentState;
                set
                {
                    if (currentState != value)
                    {
                        currentState = value;
                        OnPropertyChanged();
                    }
                }
            }

            private ObservableCollection<ShimmerState> shimmerStates;
            public ObservableCollection<ShimmerState> ShimmerStates
            {
                get => shimmerStates;
                set
                {
                    if (!Equals(ShimmerStates, value))
                    {
                        shimmerStates = value;
                        OnPropertyChanged();
                    }
                }
            }
            private ObservableCollection<DisplayListItem> cellsVMs;
            public ObservableCollection<DisplayListItem> CellsVMs
            {
                get => cellsVMs;
                set
                {
                    if (!Equals(CellsVMs, value))
                    {
                        cellsVMs = value;
                        OnPropertyChanged();
                    }
                }
            }

            public Context()
            {
                CurrentState = State.Loading;
                IsLoading = true;

                CellsVMs = new ObservableCollection<DisplayListItem>();
                ShimmerStates = new ObservableCollection<ShimmerState>();
            }

            public void Reset()
            {
                CellsVMs = new ObservableCollection<DisplayListItem>();
            }

            public void AddTransactionsVMs(System.Collections.Generic.IEnumerable<DisplayTransactionCell> vms)
            {
                foreach (var vm in vms)
                {
                    CellsVMs.Add(vm);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            [GeneratedCode("PropertyChanged.Fody", "3.4.0.0")]
            [DebuggerNonUserCode]
            protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                PropertyChanged?.Invoke(this, eventArgs);
            }
        }
    }
}
