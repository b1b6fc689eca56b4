/*
 * Fills the fuel and timing settings page of a Xamarin.Forms view from the connected device's
 * data, and forwards taps on its flash-write control. buildPage reads two tables on
 * App.SharedConnectedDevice: LimitTableData supplies a Min/Max pair per setting and SetupTableData
 * supplies the current value. For most settings both limits at 255 hide the control, equal limits
 * show the value but disable editing, and otherwise the limits become the control's range. Pickers
 * get option lists trimmed to the allowed IDs, and any exception stops the build and is reported
 * through App Center Crashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.Models;
using Xamarin.Forms;

namespace MyApp.Views.Features
{
	public partial class FuelAndTimingPage : ContentPage
	{
		/// <summary>
		/// Works through the settings in a fixed order, each guarded by its own limit pair, and
		/// only reads device data and sets control properties. Because one try block covers
		/// everything, a throw partway through leaves later controls untouched and skips the
		/// completion flag at the end.
		/// </summary>
		public void buildPage()
		{
			// Any failure, such as a missing table, lands in the catch below rather than escaping
			// to the caller.
			try
			{
				// Both injection-type limits at 255 hide the picker, and no option list is built
				// for it.
				if (App.SharedConnectedDevice.LimitTableData.InjectionTypeMin == 255.0 && App.SharedConnectedDevice.LimitTableData.InjectionTypeMax == 255.0)
				{
					((VisualElement)injectionTypeComboBox).IsVisible = false;
				}
				else
				{
					// The option ID is the value compared with the limits and the setup table; the
					// text is only what the picker displays.
					List<PickerControlItem> pickerControlItems = new List<PickerControlItem>
					{
						new PickerControlItem((short)0, "Not Used"),
						new PickerControlItem((short)1, "Batch (4 Cr)"),
						new PickerControlItem((short)2, "Split Batch (4 Cr)"),
						new PickerControlItem((short)3, "Split Seq 2x Inj Per Driver (8 Cr)"),
						new PickerControlItem((short)4, "Split Seq 1x Inj Per Driver (12r Cr)"),
						new PickerControlItem((short)5, "Full Sequential (14 Cr)")
					};
					// Reassigning pickerControlItems inside the loop does not disturb the
					// enumeration, because foreach keeps enumerating the original list instance
					// while each pass replaces the variable with a filtered copy.
					foreach (PickerControlItem item in pickerControlItems)
					{
						// Drops options outside the inclusive limit range; for example, limits 1
						// to 5 remove only ID 0, "Not Used", and leave five options.
						if (item.ID < App.SharedConnectedDevice.LimitTableData.InjectionTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.InjectionTypeMax)
						{
							// item is the loop variable, so the lambda removes exactly the option
							// being tested.
							pickerControlItems = pickerControlItems.Where((PickerControlItem t) => t.ID != item.ID).ToList();
						}
					}
					// The source is the filtered list, so any position in the picker maps to an
					// allowed ID only.
					injectionTypeComboBox.ItemsSource = pickerControlItems;
					// The picker shows each item's Description text.
					injectionTypeComboBox.ItemDisplayBinding = new Binding("Description");
					((BindableObject)injectionTypeComboBox).SetBinding(Picker.SelectedItemProperty, "ID", BindingMode.Default, (IValueConverter)null, (string)null);
					// Looks up the option whose ID equals the injection type stored in the setup
					// table; a stored value that was filtered out or has no option yields null.
					PickerControlItem pickerControlItem = pickerControlItems.Where((PickerControlItem i) => i.ID == App.SharedConnectedDevice.SetupTableData.InjectionType).FirstOrDefault();
					// A match selects the device's current mode.
					if (pickerControlItem != null)
					{
						injectionTypeComboBox.SelectedItem = pickerControlItem;
					}
					else
					{
						// With no match the first remaining option is selected, so the displayed
						// choice can differ from the stored one; an empty list gives null here.
						injectionTypeComboBox.SelectedItem = pickerControlItems.FirstOrDefault();
					}
					// Equal limits leave a single allowed option, for example 3 to 3 keeps only ID
					// 3, so the picker shows it but cannot change it.
					if (App.SharedConnectedDevice.LimitTableData.InjectionTypeMin == App.SharedConnectedDevice.LimitTableData.InjectionTypeMax)
					{
						((VisualElement)injectionTypeComboBox).IsEnabled = false;
					}
				}
				// Same hide rule for maximum injection time: both limits at 255 hide the control.
				if (App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin == 255.0 && App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax == 255.0)
				{
					((VisualElement)fuelMaximumFuelingNumericUpDown).IsVisible = false;
				}
				else
				{
					// The stored value is shown divided by ten, so a stored 125 appears as 12.5.
					fuelMaximumFuelingNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MaxInjectionTime) / 10.0;
					// Equal limits keep the displayed value but block editing, and in that case no
					// range is applied.
					if (App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin == App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax)
					{
						((VisualElement)fuelMaximumFuelingNumericUpDown).IsEnabled = false;
					}
					else
					{
						// The raw limit values become the control's range without the
						// divide-by-ten applied to the value above.
						fuelMaximumFuelingNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin;
						fuelMaximumFuelingNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax;
					}
				}
				// Both vacuum fuel-cut limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin == 255.0 && App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax == 255.0)
				{
					((VisualElement)fuelVacuumFuelCutOffNumericUpDown).IsVisible = false;
				}
				else
				{
					// Shown divided by one hundred, so a stored 250 appears as 2.5.
					fuelVacuumFuelCutOffNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelCutVacuum) / 100.0;
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin == App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax)
					{
						((VisualElement)fuelVacuumFuelCutOffNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table, unscaled.
						fuelVacuumFuelCutOffNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin;
						fuelVacuumFuelCutOffNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax;
					}
				}
				// Both RPM fuel-cut limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin == 255.0 && App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax == 255.0)
				{
					((VisualElement)fuelRPMFuelCutOffNumericUpDown).IsVisible = false;
				}
				else
				{
					// Shown multiplied by one hundred, so a stored 35 appears as 3500.
					fuelRPMFuelCutOffNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.FuelCutRPM * 100;
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin == App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax)
					{
						((VisualElement)fuelRPMFuelCutOffNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table, unscaled.
						fuelRPMFuelCutOffNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin;
						fuelRPMFuelCutOffNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax;
					}
				}
				// Both TPS fuel-cut limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin == 255.0 && App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax == 255.0)
				{
					((VisualElement)fuelCutTPSNumericUpDown).IsVisible = false;
				}
				else
				{
					// Dividing by 2.55 maps the 0 to 255 stored range onto 0 to 100, and
					// Convert.ToInt32 rounds to a whole number with ties going to the even
					// neighbour; a stored 128 gives 50.196 and shows as 50.
					fuelCutTPSNumericUpDown.Value = Convert.ToDouble(Convert.ToInt32(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelCutTPS / 2.55)));
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin == App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax)
					{
						((VisualElement)fuelCutTPSNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Unlike the other numeric settings, the limits are scaled by the same
						// 2.55 divisor as the value, so limits 0 and 255 give a range of 0 to 100.
						fuelCutTPSNumericUpDown.Minimum = Math.Round(App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin / 2.55);
						fuelCutTPSNumericUpDown.Maximum = Math.Round(App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax / 2.55);
					}
				}
				// Both sync-tooth limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin == 255.0 && App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax == 255.0)
				{
					((VisualElement)fuelInjectionSyncToothNumericUpDown).IsVisible = false;
				}
				else
				{
					// Shown exactly as stored, with no scaling.
					fuelInjectionSyncToothNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth;
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin == App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax)
					{
						((VisualElement)fuelInjectionSyncToothNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table.
						fuelInjectionSyncToothNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin;
						fuelInjectionSyncToothNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax;
					}
				}
				// Both TPS gain limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.TPSGainMin == 255.0 && App.SharedConnectedDevice.LimitTableData.TPSGainMax == 255.0)
				{
					((VisualElement)fuelTPSGainNumericUpDown).IsVisible = false;
				}
				else
				{
					// Shown exactly as stored.
					fuelTPSGainNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.TPSGain;
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.TPSGainMin == App.SharedConnectedDevice.LimitTableData.TPSGainMax)
					{
						((VisualElement)fuelTPSGainNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table.
						fuelTPSGainNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.TPSGainMin;
						fuelTPSGainNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.TPSGainMax;
					}
				}
				// Both fuel tuning mode limits at 255 hide the calculation-type picker.
				if (App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin == 255.0 && App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax == 255.0)
				{
					((VisualElement)fuelCalculationTypeComboBox).IsVisible = false;
				}
				else
				{
					// IDs 0 to 4 are the tuning modes compared with the limits and the setup
					// table.
					List<PickerControlItem> pickerControlItems2 = new List<PickerControlItem>
					{
						new PickerControlItem((short)0, "Graph MAP"),
						new PickerControlItem((short)1, "Graph MAP &TPS"),
						new PickerControlItem((short)2, "Matrix MAP"),
						new PickerControlItem((short)3, "Matrix TPS"),
						new PickerControlItem((short)4, "Graph MAP & Matrix TPS")
					};
					// Same filtering as the injection-type list: the loop walks the original list
					// while the variable is replaced by filtered copies.
					foreach (PickerControlItem item2 in pickerControlItems2)
					{
						// Removes IDs outside the inclusive range; limits 2 to 3 leave only the
						// two Matrix options.
						if (item2.ID < App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin || item2.ID > App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax)
						{
							pickerControlItems2 = pickerControlItems2.Where((PickerControlItem t) => t.ID != item2.ID).ToList();
						}
					}
					// The picker receives only the allowed tuning modes.
					fuelCalculationTypeComboBox.ItemsSource = pickerControlItems2;
					// The picker shows each item's Description text.
					fuelCalculationTypeComboBox.ItemDisplayBinding = new Binding("Description");
					((BindableObject)fuelCalculationTypeComboBox).SetBinding(Picker.SelectedItemProperty, "ID", BindingMode.Default, (IValueConverter)null, (string)null);
					// Finds the option matching the device's stored tuning mode, or null if that
					// mode was filtered out or has no option.
					PickerControlItem pickerControlItem2 = pickerControlItems2.Where((PickerControlItem i) => i.ID == App.SharedConnectedDevice.SetupTableData.FuelTuningMode).FirstOrDefault();
					// A match selects the stored mode.
					if (pickerControlItem2 != null)
					{
						fuelCalculationTypeComboBox.SelectedItem = pickerControlItem2;
					}
					else
					{
						// With no match the first remaining option is selected.
						fuelCalculationTypeComboBox.SelectedItem = pickerControlItems2[0];
					}
					// Equal limits leave one option, shown but not editable.
					if (App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin == App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax)
					{
						((VisualElement)fuelCalculationTypeComboBox).IsEnabled = false;
					}
				}
				// Both throttle-selection limits at 255 hide this picker.
				if (App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin == 255.0 && App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax == 255.0)
				{
					((VisualElement)throttleSelectionTypeComboBox).IsVisible = false;
				}
				else
				{
					// Only two choices, IDs 0 and 1.
					List<PickerControlItem> pickerControlItems3 = new List<PickerControlItem>
					{
						new PickerControlItem((short)0, "Single"),
						new PickerControlItem((short)1, "Multiple")
					};
					// Filters the list the same way as the other pickers.
					foreach (PickerControlItem item3 in pickerControlItems3)
					{
						// Limits 1 to 1, for example, remove "Single" and leave "Multiple".
						if (item3.ID < App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin || item3.ID > App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax)
						{
							pickerControlItems3 = pickerControlItems3.Where((PickerControlItem t) => t.ID != item3.ID).ToList();
						}
					}
					// The picker receives only the allowed throttle choices.
					throttleSelectionTypeComboBox.ItemsSource = pickerControlItems3;
					// The picker shows each item's Description text.
					throttleSelectionTypeComboBox.ItemDisplayBinding = new Binding("Description");
					((BindableObject)throttleSelectionTypeComboBox).SetBinding(Picker.SelectedItemProperty, "ID", BindingMode.Default, (IValueConverter)null, (string)null);
					// Matches the stored throttle selection type by ID.
					PickerControlItem pickerControlItem3 = pickerControlItems3.Where((PickerControlItem i) => i.ID == App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType).FirstOrDefault();
					// A match selects the stored choice.
					if (pickerControlItem3 != null)
					{
						throttleSelectionTypeComboBox.SelectedItem = pickerControlItem3;
					}
					else
					{
						// With no match the first remaining option is selected.
						throttleSelectionTypeComboBox.SelectedItem = pickerControlItems3[0];
					}
					// Equal limits leave one option, shown but not editable.
					if (App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax)
					{
						((VisualElement)throttleSelectionTypeComboBox).IsEnabled = false;
					}
				}
				// Both injector-ratio limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.InjectorRatioMin == 255.0 && App.SharedConnectedDevice.LimitTableData.InjectorRatioMax == 255.0)
				{
					((VisualElement)fuelRatioNumericUpDown).IsVisible = false;
				}
				else
				{
					// Shown exactly as stored.
					fuelRatioNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.InjectorRatio;
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.InjectorRatioMin == App.SharedConnectedDevice.LimitTableData.InjectorRatioMax)
					{
						((VisualElement)fuelRatioNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table.
						fuelRatioNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.InjectorRatioMin;
						fuelRatioNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.InjectorRatioMax;
					}
				}
				// Both fuel-offset limits at 255 hide this control.
				if (App.SharedConnectedDevice.LimitTableData.FuelOffsetMin == 255.0 && App.SharedConnectedDevice.LimitTableData.FuelOffsetMax == 255.0)
				{
					((VisualElement)fuelOffsetNumericUpDown).IsVisible = false;
				}
				else
				{
					// Shown divided by ten, so a stored 15 appears as 1.5.
					fuelOffsetNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelOffset) / 10.0;
					// Equal limits show the value read-only.
					if (App.SharedConnectedDevice.LimitTableData.FuelOffsetMin == App.SharedConnectedDevice.LimitTableData.FuelOffsetMax)
					{
						((VisualElement)fuelOffsetNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table, unscaled.
						fuelOffsetNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.FuelOffsetMin;
						fuelOffsetNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.FuelOffsetMax;
					}
				}
				// Unlike the other settings, limits of 0 and 0 also hide the trim-count control,
				// as well as 255 and 255.
				if ((App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin == 255.0 && App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax == 255.0) || (App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin == 0.0 && App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax == 0.0))
				{
					((VisualElement)injectorTrimCountNumericUpDown).IsVisible = false;
				}
				else if (App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin == App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax && App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin == 0.0)
				{
					((VisualElement)injectorsGroupBox).IsVisible = false;
					// Passes zero trim injectors to the page's trim layout method.
					SetInjectorTrimUI(0);
				}
				else
				{
					// Shown exactly as stored.
					injectorTrimCountNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors;
					// Equal limits show the count read-only.
					if (App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin == App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax)
					{
						((VisualElement)injectorTrimCountNumericUpDown).IsEnabled = false;
					}
					else
					{
						// Range comes straight from the limit table.
						injectorTrimCountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin;
						injectorTrimCountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax;
					}
					// Lays out the trim section for the stored number of trim injectors; the count
					// is taken from the setup table, not from the control.
					SetInjectorTrimUI(App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors);
				}
				// The eight trim controls always receive their ranges, whatever the trim-count
				// branch above did.
				injectorTrimInj1CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ1TrimValueMin;
				// Each injector has its own limit pair in the limit table.
				injectorTrimInj1CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ1TrimValueMax;
				// Injector 2 range from its own limits.
				injectorTrimInj2CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ2TrimValueMin;
				// Injector 2 maximum.
				injectorTrimInj2CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ2TrimValueMax;
				// Injector 3 range from its own limits.
				injectorTrimInj3CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ3TrimValueMin;
				// Injector 3 maximum.
				injectorTrimInj3CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ3TrimValueMax;
				// Injector 4 range from its own limits.
				injectorTrimInj4CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ4TrimValueMin;
				// Injector 4 maximum.
				injectorTrimInj4CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ4TrimValueMax;
				// Injector 5 range from its own limits.
				injectorTrimInj5CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ5TrimValueMin;
				// Injector 5 maximum.
				injectorTrimInj5CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ5TrimValueMax;
				// Injector 6 range from its own limits.
				injectorTrimInj6CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ6TrimValueMin;
				// Injector 6 maximum.
				injectorTrimInj6CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ6TrimValueMax;
				// Injector 7 range from its own limits.
				injectorTrimInj7CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ7TrimValueMin;
				// Injector 7 maximum.
				injectorTrimInj7CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ7TrimValueMax;
				// Injector 8 range from its own limits.
				injectorTrimInj8CountNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.INJ8TrimValueMin;
				// Injector 8 maximum.
				injectorTrimInj8CountNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.INJ8TrimValueMax;
				// Trim values are shown halved, so a stored 7 appears as 3.5; all eight are set,
				// including injectors beyond the trim count.
				injectorTrimInj1CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ1TrimValue) / 2.0;
				// Injector 2 trim, halved.
				injectorTrimInj2CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ2TrimValue) / 2.0;
				// Injector 3 trim, halved.
				injectorTrimInj3CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ3TrimValue) / 2.0;
				// Injector 4 trim, halved.
				injectorTrimInj4CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ4TrimValue) / 2.0;
				// Injector 5 trim, halved.
				injectorTrimInj5CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ5TrimValue) / 2.0;
				// Injector 6 trim, halved.
				injectorTrimInj6CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ6TrimValue) / 2.0;
				// Injector 7 trim, halved.
				injectorTrimInj7CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ7TrimValue) / 2.0;
				// Injector 8 trim, halved.
				injectorTrimInj8CountNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.INJ8TrimValue) / 2.0;
				// A pin index above zero sends the index and its label to DeviceHelper; zero or
				// less hides the label instead.
				if (App.SharedConnectedDevice.SetupTableData.Injector1PinIndex > 0)
				{
					// The label is passed in so the helper can work on it for this pin index.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector1PinIndex, injectorDriverOutput1PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput1PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 2's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector2PinIndex > 0)
				{
					// Injector 2's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector2PinIndex, injectorDriverOutput2PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput2PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 3's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector3PinIndex > 0)
				{
					// Injector 3's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector3PinIndex, injectorDriverOutput3PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput3PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 4's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector4PinIndex > 0)
				{
					// Injector 4's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector4PinIndex, injectorDriverOutput4PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput4PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 5's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector5PinIndex > 0)
				{
					// Injector 5's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector5PinIndex, injectorDriverOutput5PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput5PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 6's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector6PinIndex > 0)
				{
					// Injector 6's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector6PinIndex, injectorDriverOutput6PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput6PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 7's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector7PinIndex > 0)
				{
					// Injector 7's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector7PinIndex, injectorDriverOutput7PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput7PinIndexLabel).IsVisible = false;
				}
				// Same rule for injector 8's output label.
				if (App.SharedConnectedDevice.SetupTableData.Injector8PinIndex > 0)
				{
					// Injector 8's pin index and label go to the helper.
					DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Injector8PinIndex, injectorDriverOutput8PinIndexLabel);
				}
				else
				{
					((VisualElement)injectorDriverOutput8PinIndexLabel).IsVisible = false;
				}
				// Reached only when every step above finished without throwing; after a failure
				// the flag keeps whatever value it had before.
				loadCompleted = true;
			}
			catch (Exception ex)
			{
				// Reports the exception to App Center without attachments and swallows it, so
				// callers of buildPage never see the failure.
				Crashes.TrackError(ex, null, Array.Empty<ErrorAttachmentLog>());
			}
		}

		/// <summary>
		/// Tap handler for the flash-write control; the sender and event arguments are ignored.
		/// </summary>
		private void flashWrite_Tapped(object sender, EventArgs e)
		{
			// Forwards every tap straight to the page's flash-write callback, with no check of
			// loadCompleted or page state first.
			FlashWriteCallback();
		}
	}
}
