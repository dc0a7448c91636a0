/*
 * Loads the building's kiosks from NorriraApiSystem, wraps each one in a KioskViewModel and keeps
 * a filtered list for searching. Refresh fills Kiosks, then UpdateFilter derives FilteredKiosks
 * from Kiosks and SearchQuery, and every assignment to SearchQuery filters again. Each kiosk item
 * forwards call and open-door actions to CallSystem.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORRIRA.Desktop.XamarinForms.Models;
using NORRIRA.Desktop.XamarinForms.Systems;
using Xamarin.Forms;

namespace NORRIRA.Desktop.XamarinForms.ViewModels
{
    public class KiosksViewModel : BindableModel
    {
        [ManualUpdate]
        public List<KioskViewModel> Kiosks { get; set; }

        public List<KioskViewModel> FilteredKiosks { get; set; }

        string _searchQuery = string.Empty;

        /// <summary>
        /// The setter filters again on every assignment, even when the value is unchanged.
        /// </summary>
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                _searchQuery = value;
                UpdateFilter();
            }
        }

        public KiosksViewModel()
        {
            Refresh();
        }

        /// <summary>
        /// Declared async void, so the constructor starts it and returns at the first await. IsBusy
        /// is cleared and the filter is reapplied after success and after a caught exception alike,
        /// and a null result keeps the previous list.
        /// </summary>
        public async void Refresh()
        {
            IsBusy = true;
            try
            {
                var data = await NorriraApiSystem.Instance.GetBuildingKiosksAsync();
                if (data != null)
                {
                    Kiosks = data.Select(x => new KioskViewModel(x)).ToList();
                }
                else
                {
                    // Don't clear - keep current results
                }
            }
            catch (Exception exc)
            {
                App.Instance.DisplayAlert("Error", exc.ToString(), "OK");
            }
            IsBusy = false;
            UpdateFilter();
        }

        public void UpdateFilter()
        {
            // An empty or whitespace query shows every kiosk, and FilteredKiosks then refers to
            // the same list as Kiosks. Any other query is matched as a case-sensitive ordinal
            // substring of GUID or Name: Lobby matches the location Main Lobby but not main lobby.
            if (string.IsNullOrWhiteSpace(SearchQuery) || Kiosks == null)
                FilteredKiosks = Kiosks;
            else
                FilteredKiosks = Kiosks.Where(x =>
                    x.GUID.Contains(SearchQuery) ||
                    x.Name.Contains(SearchQuery)).ToList();

            UpdateProperties(true);
        }
    }

    public class KioskViewModel : BindableModel
    {
        public GetKioskModel Model { get; private set; }

        public string Name => Model?.location;
        public string GUID => Model?.guid;

        public KioskViewModel()
        { }

        public KioskViewModel(GetKioskModel model)
        {
            Model = model;
        }

        public Command CallCommand
            => new Command(() =>
            {
                // SendCallMe runs on a thread-pool thread. Its callback sends ShowWindow, which
                // CallViewModel handles by moving the work to the UI thread.
                System.Threading.Tasks.Task.Run(() => CallSystem.Instance.SendCallMe(Model, ()=> 
                {
                    MessagingCenter.Instance.Send(App.Instance, "ShowWindow");
                }));
            });

        public Command OpenDoorCommand
            => new Command(() =>
            {
                CallSystem.Instance.OpenDoor(Model);
            });
    }
}
