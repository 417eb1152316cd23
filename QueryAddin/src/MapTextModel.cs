/*
 * A text placed on the map. TextDialogModel writes its MapText... properties and the map text
 * style binds them; the edit, move and delete commands raise ActionRequest (edit opens the text
 * dialog), which GraphicHelper answers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Extensibility;

namespace QueryAddin
{
    /// <summary>
    /// Tells the ActionRequest handler which action to carry out for the text.
    /// </summary>
    public class NotifyMapTextActionArgs : EventArgs
    {
        public MapTextAction Action { get; set; }
    }

    public class MapTextModel : INotifyPropertyChanged
    {
        private string _sValue;
        private FontFamily _FontFamily;
        private double _dFontSize;
        private FontWeight _FontWeight;
        private FontStyle _FontStyle;
        private TextDecorationCollection _Decorations;
        private Brush _Foreground;
        private double _dAngle;
        private TextAlignment _Alignment;
        private bool _bIsSelected;

        public MapTextModel()
        {
            // Each instance gets a new Guid as its ID, and the private setter keeps it fixed after
            // construction.
            ID = Guid.NewGuid().ToString();

            CommandHelper ch = new CommandHelper(true);
            // Edit hands this instance to the text dialog; Move and Delete only raise
            // ActionRequest, so the model itself never moves or removes anything.
            ch.AddExecuteAction(p => TextDialogModel.OpenExisting(this));
            EditCommand = ch;
            ch = new CommandHelper(true);
            ch.AddExecuteAction(p => RaiseActionRequest(MapTextAction.Move));
            MoveCommand = ch;
            ch = new CommandHelper(true);
            ch.AddExecuteAction(p => RaiseActionRequest(MapTextAction.Delete));
            DeleteCommand = ch;
        }

        public string ID { get; private set; }

        /// <summary>
        /// Every setter raises PropertyChanged with its own name, through CallerMemberName, even
        /// when the value is unchanged. None of them raises ActionRequest, so the map lays the text
        /// out again only when UpdateLayout is called.
        /// </summary>
        public string MapTextValue { get { return _sValue; } set { _sValue = value; RaisePropertyChanged(); } }
        public FontFamily MapTextFontFamily { get { return _FontFamily; } set { _FontFamily = value; RaisePropertyChanged(); } }
        public double MapTextFontSize { get { return _dFontSize; } set { _dFontSize = value; RaisePropertyChanged(); } }
        public FontWeight MapTextFontWeight { get { return _FontWeight; } set { _FontWeight = value; RaisePropertyChanged(); } }
        public FontStyle MapTextFontStyle { get { return _FontStyle; } set { _FontStyle = value; RaisePropertyChanged(); } }
        public TextDecorationCollection MapTextDecorations { get { return _Decorations; } set { _Decorations = value; RaisePropertyChanged(); } }
        public Brush MapTextForeground { get { return _Foreground; } set { _Foreground = value; RaisePropertyChanged(); } }
        public double MapTextAngle { get { return _dAngle; } set { _dAngle = value; RaisePropertyChanged(); } }
        public TextAlignment MapTextAlignment { get { return _Alignment; } set { _Alignment = value; RaisePropertyChanged(); } }
        public bool MapTextIsSelected { get { return _bIsSelected; } set { _bIsSelected = value; RaisePropertyChanged(); } }

        public ICommand EditCommand { get; private set; }
        public ICommand MoveCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler of this event does the moving, deleting and layout; with no subscriber, the
        /// Move and Delete commands and UpdateLayout have no effect.
        /// </summary>
        public event EventHandler<NotifyMapTextActionArgs> ActionRequest;

        /// <summary>
        /// Asks the map to lay the text out again after its values changed.
        /// </summary>
        public void UpdateLayout()
        {
            RaiseActionRequest(MapTextAction.UpdateLayout);
        }

        private void RaiseActionRequest(MapTextAction action)
        {
            // With no subscriber, the request is dropped without error.
            if (ActionRequest == null) return;
            ActionRequest(this, new NotifyMapTextActionArgs { Action = action });
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            // The setters rely on CallerMemberName to fill in the property name.
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }
    }
}
