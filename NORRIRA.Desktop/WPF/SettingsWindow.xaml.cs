/*
 * Lets the user pick a camera and a microphone from the video and audio input devices that
 * DirectShow lists, and stores each choice as an app setting under the key camera or mic. The
 * constructor fills both combo boxes with device names. It then preselects the saved name, or the
 * first device when nothing is saved. Each box has a flag shared by its selection-changed and
 * drop-down-closed handlers. A selection is always saved at once, and closing the list saves again
 * only when the last selection was not made while the list was open.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DirectShowLib;
using NORRIRA.Desktop.WPF.Properties;
using NORRIRA.Desktop.XamarinForms.Systems;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Cleared when a selection happens while the drop-down is open, so the following close
        /// event skips a second save; the close handler always sets it back to true.
        /// </summary>
        bool handleCameras = true;
        bool handleMics = true;

        public SettingsWindow()
        {
            InitializeComponent();

            var camerasList = LoadCameras();
            CamerasComboBox.ItemsSource = LoadCameras();

            var micList = LoadMics();
            MicsComboBox.ItemsSource = LoadMics();

            var selectedCam = App.GetSetting("camera");
            var selectedMic = App.GetSetting("mic");

            // An empty saved value falls back to the first device name, or to null when no device
            // is present.
            CamerasComboBox.SelectedValue = string.IsNullOrEmpty(selectedCam) ? camerasList.FirstOrDefault() : selectedCam;
            MicsComboBox.SelectedValue = string.IsNullOrEmpty(selectedMic) ? micList.FirstOrDefault() : selectedMic;
        }

        private string[] LoadCameras()
        {
            // Each device object is disposed as soon as its name is copied, so only plain name
            // strings leave this method, in enumeration order.
            var deviceList = new System.Collections.Generic.List<DsDevice>(DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice));
            var nameList= new System.Collections.Generic.List<string>();
            foreach (var camera in deviceList)
            {
                nameList.Add(camera.Name);
                camera.Dispose();
            };

            return nameList.ToArray();
        }

        private string[] LoadMics()
        {
            var deviceList = new System.Collections.Generic.List<DsDevice>(DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice));
            var nameList = new System.Collections.Generic.List<string>();
            foreach (var mic in deviceList)
            {
                nameList.Add(mic.Name);
                mic.Dispose();
            };

            return nameList.ToArray();
        }

        /// <summary>
        /// Saves on close only when the last selection did not already save while the list was
        /// open; either way the flag is reset for the next round.
        /// </summary>
        private void CamerasComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            if (handleCameras)
                HandleCameras();
            handleCameras = true;
        }

        private void CamerasComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // Records whether this change came from the open list; the save below happens in both
            // cases.
            handleCameras = !comboBox.IsDropDownOpen;
            HandleCameras();
        }

        private void HandleCameras()
        {
            // The items are the name strings from LoadCameras, so the device name itself is what
            // gets stored.
            var selected = CamerasComboBox.SelectedItem.ToString();
            App.SetSetting("camera", selected);
        }

        private void MicsComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            if (handleMics)
                HandleMics();
            handleMics = true;
        }

        /// <summary>
        /// Mirrors the camera handlers, using the mic flag and the mic setting key.
        /// </summary>
        private void MicsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            handleMics = !comboBox.IsDropDownOpen;
            HandleMics();
        }

        private void HandleMics()
        {
            var selected = MicsComboBox.SelectedItem.ToString();
            App.SetSetting("mic", selected);
        }
    }
}
