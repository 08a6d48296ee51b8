/*
 * Shows a wizard step list whose view comes from a pack URI. The window title is set once, at
 * construction, by joining two resource strings. On every show the Menu and Content child areas
 * are looked up by name through Find, and a change notification is raised only when the returned
 * instance differs from the stored one.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Area;
using System;

namespace QUAREFEN.LogReader
{
    class LogReaderAreaViewModel : WizardStepListAreaViewModel
    {
        IAreaViewModel _NOTUSE_Menu;
        public IAreaViewModel Menu
        {
            get => _NOTUSE_Menu;
            private set
            {
                if (_NOTUSE_Menu == value)
                    return;
                _NOTUSE_Menu = value;
                RaisePropertyChanged(nameof(Menu));
            }
        }

        IAreaViewModel _NOTUSE_Content;
        public IAreaViewModel Content
        {
            get => _NOTUSE_Content;
            private set
            {
                if (_NOTUSE_Content == value)
                    return;
                _NOTUSE_Content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        public LogReaderAreaViewModel(IWindow window, IAreaReader areaReader) : base(areaReader)
        {
            window.Title = Properties.Resources.Title + Properties.Resources.TitleBy;
        }

        public override Uri GetResources() => PackUri.Create(this, "/LogReaderArea/LogReaderAreaView.xaml");

        public override void OnShow()
        {
            // The base show runs first. Menu and Content are looked up again on every show, not
            // once, so a new instance from Find replaces the stored one.
            base.OnShow();
            Content = Find(nameof(Content));
            Menu = Find(nameof(Menu));         
        }
    }
}
