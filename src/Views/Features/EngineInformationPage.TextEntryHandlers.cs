using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

/// <summary>
/// Namespace that contains the Views.
/// </summary>
namespace MyApp.Views.Features
{
    /// <summary>
    /// The Engine Information Page.
    /// </summary>
    public partial class EngineInformationPage : ContentPage
    {
        /// <summary>
        /// Occurs when the applicable Entry's text has changed.
        /// </summary>
        /// <param name="sender">The object where the method is attached to.</param>
        /// <param name="e">Event arguments for the event.</param>
        void nameTextbox_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // A null Text gets through the comparison and the assignment below, then throws at
            // Trim. The catch only reports it, and no bytes are written.
            try
            {
                // loadCompleted stops writes while the page fills the entry. The comparison skips
                // writes when the text already matches the stored name.
                if ((loadCompleted == true) && (nameTextbox.Text != App.SharedConnectedDevice.SetupTableData.VehicleName))
                {
                    //Set vehicle name.
                    App.SharedConnectedDevice.SetupTableData.VehicleName = nameTextbox.Text;

                    //Write vehicle name to EEPROM.
                    int address = 170;
                    // Only the trimmed text is sent, so leading and trailing spaces never reach
                    // the device.
                    char[] asciiCharacters = App.SharedConnectedDevice.SetupTableData.VehicleName.Trim().ToCharArray(0, App.SharedConnectedDevice.SetupTableData.VehicleName.Trim().Length);
                    // The loop allows 16 passes, but the break at 185 stops it after 15 writes.
                    // The name fills 170 to 184 and never reaches the model field at 185. A
                    // 20-character name keeps only its first 15 characters on the device, while
                    // SetupTableData holds the whole text.
                    for (int i = 0; i < 16; i++)
                    {
                        if (i >= asciiCharacters.Length)
                        {
                            // Positions past the text are written as 0, which clears what a longer
                            // earlier name left. Every keystroke rewrites all 15 bytes.
                            ThreePartWriteCallback((Byte)230, (byte)address, 0);
                        }
                        else
                        {
                            // Characters above 255 don't fit a byte and go as '?'. Others keep
                            // their code, so 'é' (233) goes as 233.
                            ThreePartWriteCallback((Byte)230, (byte)address, asciiCharacters[i] <= 255 ? (byte)asciiCharacters[i] : (byte)'?');
                        }

                        address++;

                        if (address == 185)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Occurs when the applicable Entry's text has changed.
        /// </summary>
        /// <param name="sender">The object where the method is attached to.</param>
        /// <param name="e">Event arguments for the event.</param>
        void modelTextbox_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if ((loadCompleted == true) && (modelTextbox.Text != App.SharedConnectedDevice.SetupTableData.VehicleModel))
                {
                    //Set vehicle model.
                    App.SharedConnectedDevice.SetupTableData.VehicleModel = modelTextbox.Text;

                    //Write vehicle model to EEPROM.
                    int address = 185;
                    char[] asciiCharacters = App.SharedConnectedDevice.SetupTableData.VehicleModel.Trim().ToCharArray(0, App.SharedConnectedDevice.SetupTableData.VehicleModel.Trim().Length);
                    // Same layout as the name: addresses 185 to 199, 15 bytes, stopping before the
                    // engine field at 200.
                    for (int i = 0; i < 16; i++)
                    {
                        if (i >= asciiCharacters.Length)
                        {
                            ThreePartWriteCallback((Byte)230, (byte)address, 0);
                        }
                        else
                        {
                            ThreePartWriteCallback((Byte)230, (byte)address, asciiCharacters[i] <= 255 ? (byte)asciiCharacters[i] : (byte)'?');
                        }

                        address++;

                        if (address == 200)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Occurs when the applicable Entry's text has changed.
        /// </summary>
        /// <param name="sender">The object where the method is attached to.</param>
        /// <param name="e">Event arguments for the event.</param>
        void engineTextbox_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if ((loadCompleted == true) && (engineTextbox.Text != App.SharedConnectedDevice.SetupTableData.EngineTypeDescription))
                {
                    //Set engine name.
                    App.SharedConnectedDevice.SetupTableData.EngineTypeDescription = engineTextbox.Text;

                    //Write engine name to EEPROM.
                    int address = 200;
                    char[] asciiCharacters = App.SharedConnectedDevice.SetupTableData.EngineTypeDescription.Trim().ToCharArray(0, App.SharedConnectedDevice.SetupTableData.EngineTypeDescription.Trim().Length);
                    // Engine text takes addresses 200 to 214, and the break at 215 limits it to 15
                    // characters.
                    for (int i = 0; i < 16; i++)
                    {
                        if (i >= asciiCharacters.Length)
                        {
                            ThreePartWriteCallback((Byte)230, (byte)address, 0);
                        }
                        else
                        {
                            ThreePartWriteCallback((Byte)230, (byte)address, asciiCharacters[i] <= 255 ? (byte)asciiCharacters[i] : (byte)'?');
                        }

                        address++;

                        if (address == 215)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
