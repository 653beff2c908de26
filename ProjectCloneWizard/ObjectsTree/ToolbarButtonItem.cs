/*
 * Bindable toolbar button models: a plain button with name, header, icon, command and parameter,
 * and a toggle variant that adds a checked state and an event. Every setter stores the value and
 * raises PropertyChanged without comparing it to the old one. IsEnabled and ShowCaption have
 * private setters, so from outside they keep their starting value of true.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using ProjectCloneWizard.ViewModels;
using Welletec.Pilot.Theme.Controls;

namespace ProjectCloneWizard.ObjectsTree
{
    public class ToolbarButtonItem : PropertyChangedBase, IToolbarButtonItem
    {
        private string _name;
        private object _header;
        private ImageSource _icon;
        private ICommand _command;
        private object _commandParameter;
        private bool? _isEnabled = true;
        private bool _showCaption = true;

        public ToolbarButtonItem(string name)
        {
            Name = name;
        }

        public object Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyOfPropertyChanged(() => Header);
            }
        }

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChanged(() => Icon);
            }
        }

        public ICommand Command
        {
            get { return _command; }
            set
            {
                _command = value;
                NotifyOfPropertyChanged(() => Command);
            }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
            set
            {
                _commandParameter = value;
                NotifyOfPropertyChanged(() => CommandParameter);

                (Command as DelegateCommandBase)?.RaiseCanExecuteChanged();
            }
        }

        public bool? IsEnabled
        {
            get { return _isEnabled; }
            private set
            {
                _isEnabled = value;
                NotifyOfPropertyChanged(() => IsEnabled);
            }
        }

        public bool ShowCaption
        {
            get { return _showCaption; }
            private set
            {
                _showCaption = value;
                NotifyOfPropertyChanged(() => ShowCaption);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChanged(() => Name);
            }
        }
    }


    public class ToolbarToggleButtonItem : ToolbarButtonItem, IToolbarToggleButtonItem
    {
        private bool _isChecked;

        public ToolbarToggleButtonItem(string name)
            : base(name)
        {
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChanged(() => IsChecked);
                // OnChecked fires on each assignment of true, also when the item is already
                // checked, and never on unchecking.
                if (_isChecked && OnChecked != null)
                    OnChecked(this, EventArgs.Empty);
            }
        }

        public event EventHandler OnChecked;
    }
}
