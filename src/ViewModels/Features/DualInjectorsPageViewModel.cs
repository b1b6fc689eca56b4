/*
 * Holds the values DualInjectorsPage binds to: a micro-fuelling tune of three short values, a type
 * picked from a fixed list of three names, a tune page with a file name, and a command that sends
 * the single byte 0xF7 to the shared device.
 */
using MyApp.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace MyApp.ViewModels.Features
{
    // The view-model of DualInjectorsPage's parameterless form (DualInjectorsPage.Layout.cs): the micro-fuelling
    // tune values its handlers set, the micro-fuelling types and a flash write that commits the ECU's RAM to flash.
    public class DualInjectorsPageViewModel : BaseViewModel
    {
        public DualInjectorsPageViewModel()
        {
            // Sends 0xF7 through ConnectionService.WriteToSerial, waiting up to 1500 ms for the
            // first reply byte. The reply, or null when nothing arrives or the link is down, is
            // discarded.
            FlashWriteCommand = new RelayCommand(() => DependencyService.Get<IConnectionService>().WriteToSerial(new byte[] { 0xF7 }, App.SharedConnectedDevice, 1500));
        }

        public MicroFuelingTune Tune { get; } = new MicroFuelingTune();

        public MicroFuelingSettings Settings { get; } = new MicroFuelingSettings();

        public IList<string> MicroFuelingTypesList { get; } = new List<string> { "None", "Ratio", "Graph" };

        public TunePage SelectedTunePage { get; set; }

        public ICommand FlashWriteCommand { get; }

        public class MicroFuelingTune
        {
            public short InjectorRatioAdjust { get; set; }
            public short InjectorDutyLimit { get; set; }
            public short InjectorTimeLimit { get; set; }
        }

        public class MicroFuelingSettings
        {
            public string MicroFuelingType { get; set; }
        }

        public class TunePage
        {
            public string FileName { get; set; }
        }

        private class RelayCommand : ICommand
        {
            private readonly Action action;

            public RelayCommand(Action action)
            {
                this.action = action;
            }

            /// <summary>
            /// Adding or removing handlers does nothing, because CanExecute always returns true and
            /// so there is never a state change to announce.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => action();
        }
    }
}
