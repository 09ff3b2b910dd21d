/*
 * Drives a service's detail page. One request fetches the current details, the effective entries
 * and the RiCe entries, reformats them into display strings and publishes them to three
 * collections. Three more commands download PDF reports for the same service and open them with
 * the platform viewer. When the server returns an empty report, one of three events is raised
 * instead, so the page can react. Every command captures the service id given to the constructor,
 * sets IsBusy at its start and clears it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APPSaisieFrais.Views.Roadmap;
using LIBSaisieFrais.Models;
using Xamarin.Forms;
using Acr.UserDialogs;
using APPSaisieFrais.Helpers;
using Xamarin.Essentials;
using System.IO;

namespace APPSaisieFrais.ViewModels
{
    public class RoadMapDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// A one-element list holding the last fetched result; the three collections below are
        /// filled from its first entry.
        /// </summary>
        public List<RoadMapCurrentDetailsReturn> RoadMapCurrentDetailsReturns { get; set; }
        public ObservableRangeCollection<CurrentDetails> CurrentDetails { get; set; }
        public ObservableRangeCollection<CurrentDetailEffective> CurrentDetailEffectives { get; set; }
        public ObservableRangeCollection<CurrentDetailRice> CurrentDetailsRices { get; set; }
        public Command LoadCurrentDetailsCommand { get; set; }
        public Command LoadGetReportsPrevisiteCommand { get; set; }
        public Command LoadGetReportsAppelPrepaCommand { get; set; }
        public Command LoadGetReportsLastInventoryCommand { get; set; }
        /// <summary>
        /// Raised when the last-inventory report comes back empty; the sender is a new object, not
        /// this view model.
        /// </summary>
        public EventHandler lastInventory;
        public EventHandler informationSupp;
        public EventHandler previsite;


        /// <summary>
        /// Raises lastInventory only if a handler is attached.
        /// </summary>
        public void OnLastInventory()
        {
            lastInventory?.Invoke(new object(), new EventArgs());
        }
        /// <summary>
        /// Uses the same null-checked raise for the supplementary-information event, which fires
        /// when the AppelPrepa report is empty.
        /// </summary>
        public void OnInformationSupp()
        {
            if (informationSupp != null)
            {
                informationSupp(new object(), new EventArgs());
            }
        }

        /// <summary>
        /// Raised when the previsite report is empty.
        /// </summary>
        public void OnPrevisite()
        {
            if (previsite != null)
            {
                previsite(new object(), new EventArgs());
            }

        }

        /// <summary>
        /// Set from each current-detail item in turn, so when there are several items the last one
        /// wins.
        /// </summary>
        public long idInventory;
        public string dateplannedstring;
        public RoadMapDetail rmd;

        /// <summary>
        /// Only rmd is stored; idServices lives on solely inside the four command closures.
        /// </summary>
        public RoadMapDetailViewModel(RoadMapDetail rmd, int idServices)
        {
            CurrentDetails = new ObservableRangeCollection<CurrentDetails>();
            CurrentDetailEffectives = new ObservableRangeCollection<CurrentDetailEffective>();
            CurrentDetailsRices = new ObservableRangeCollection<CurrentDetailRice>();
            LoadGetReportsAppelPrepaCommand = new Command(async () => await ExecuteLoadGetReportsAppelPrepaCommand(idServices));
            LoadGetReportsLastInventoryCommand = new Command(async () => await ExecuteLoadGetReportsLastInventoryCommand(idServices));
            LoadGetReportsPrevisiteCommand = new Command(async () => await ExecuteLoadGetReportsPrevisiteCommand(idServices));
            LoadCurrentDetailsCommand = new Command(async () => await ExecuteLoadCurrentDetailsCommand(idServices));
            this.rmd = rmd;
        }

        async Task ExecuteLoadCurrentDetailsCommand(int idServices )
        {
            IsBusy = true;
            try
            {
                try
                {
                    long idWorker = (long)Application.Current.Properties["idWorker"];
                    // Requires an idWorker stored as a boxed long in the application properties; a
                    // missing key or another type throws into the catch below.
                    var currentDetailReturns = await WebDataServices.Instance.GetAsync<RoadMapCurrentDetailsReturn>("/roadmap/getcurrentdetail?idServices=" + idServices + "&idWorkers=" + idWorker);
                    List<RoadMapCurrentDetailsReturn> currentDetailReturnsList = new List<RoadMapCurrentDetailsReturn>();
                    currentDetailReturnsList.Add(currentDetailReturns);


                    // If a list in the response is null, the loop throws here; the catch shows an
                    // alert and the collections keep their previous content.
                    foreach (var item in currentDetailReturns.currentDetails)
                    { 
                        item.nameShop = " " + item.nameShop;
                        item.address1Customers = " " + item.address1Customers;
                        item.address2Customers = " " + item.address2Customers;
                        // Each right-hand side is read before the assignment, so a field can be
                        // rebuilt from its own old value; for example, postcode "12345" and town
                        // "Town" become " 12345 Town".
                        item.nameTown = " " + item.postcodeTown +" " + item.nameTown;
                        item.nameContact = item.nameContact + " " + item.firstNameContact + "\n " + item.numTelMobileContact;
                        // The old cMallNameCustomers is read before it is overwritten, so it ends
                        // up on the third line of the new value.
                        item.cMallNameCustomers = Resources["ROADMAPDETAIL_MALL"] + item.mallNameCustomers + "\n " + item.mallAccessCustomers + "\n " + item.cMallNameCustomers + "\n " + item.cMallnumMobileCustomers;
                        item.nameCodeCustomers = Resources["ROADMAPDETAIL_MAG_CODE"] + item.nameCodeCustomers;
                        item.stockplannedText = Resources["ROADMAPDETAIL_STOCK"] + item.stockPlannedServices;
                        // A null count becomes 0, so the staff text shows "0" instead of ending at
                        // the label.
                        item.countOperatorClientServices = item.countOperatorClientServices ?? 0;                        
                        item.opperatorClientServicesText = Resources["ROADMAPDETAIL_CUSTOMER_STAFF"] + item.countOperatorClientServices;
                        // Builds the link from a fixed documents base path with the folder name
                        // appended as is.
                        item.procedureFolderNameLien = "https://documents.example/Documents%20partages/Bases%20et%20procédures/" + item.procedureFolderName;

                        // This is overwritten for each item, so the last item sets the title; with
                        // no datePlanned the title is a single space.
                        Title = item.datePlanned?.ToShortDateString() + " " + item.datePlanned?.ToShortTimeString();
                        idInventory = item.idServices;
                        // Nullable ToString returns an empty string when datePlanned has no value.
                        dateplannedstring = item.datePlanned.ToString();

                    }

                    foreach (var item in currentDetailReturns.currentDetailEffectives)
                    { 
                        
                        // A null startTime leaves datePlannedtime null.
                        item.datePlannedtime = item.startTime?.ToShortTimeString();
                    }

                    foreach (var item in currentDetailReturns.currentDetailRiCes)
                    {
                        item.name = item.name + " " + item.firstname;
                        item.datePlannedtime = item.datePlanned?.ToShortTimeString();
                    }

                   RoadMapCurrentDetailsReturns = currentDetailReturnsList;
                   // First() here is the result fetched above, the only entry in the list.
                   CurrentDetails.ReplaceRange(RoadMapCurrentDetailsReturns.First().currentDetails);
                   CurrentDetailEffectives.ReplaceRange(RoadMapCurrentDetailsReturns.First().currentDetailEffectives);
                   CurrentDetailsRices.ReplaceRange(RoadMapCurrentDetailsReturns.First().currentDetailRiCes);
                }
                catch (Exception exception)
                {
                    await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
                }


            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// ShowLoading sits inside the try and HideLoading in the finally, so the loading mask is
        /// removed on every exit, including the early return for an empty report.
        /// </summary>
        async Task ExecuteLoadGetReportsAppelPrepaCommand(int idServices)
        {
            IsBusy = true;
            try
            {
                UserDialogs.Instance.ShowLoading(Resources["LBL_LOADING"], MaskType.None);
                byte[] reportAP = await WebDataServices.Instance.GetAsync<byte[]>("/roadmap/getreportappelprepa?idServices=" + idServices);
                // An empty report fires informationSupp, as the other two reports do.
                if (reportAP == null || reportAP.Length == 0)
                {
                    OnInformationSupp();
                    return;
                }
                if (reportAP.Length > 0)
                {
                    // pdfPath is joined by plain concatenation, so it must end with a directory
                    // separator; for example, "…/pdf/" with service 42 gives "…/pdf/42.pdf".
                    if (!System.IO.Directory.Exists(Extension.pdfPath))
                    {
                        System.IO.Directory.CreateDirectory(Extension.pdfPath);
                    }
                    // All three reports use the same "idServices.pdf" name, so each download
                    // overwrites the file left by the previous report for that service.
                    string filename = Extension.pdfPath + idServices + ".pdf";
                    System.IO.File.WriteAllBytes(filename, reportAP);
                    // Opens the written file with the platform's default handler through the
                    // Xamarin.Essentials Launcher.
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(filename)
                    });
                }
            }
            catch (Exception exception)
            {
                await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
            }

        }

        /// <summary>
        /// Follows the same flow for the last-inventory report; the outer try only carries the
        /// finally, while the inner one turns failures into an alert.
        /// </summary>
        async Task ExecuteLoadGetReportsLastInventoryCommand(int idServices)
        {
            IsBusy = true;

            try
            {
               
                try
                {
                    UserDialogs.Instance.ShowLoading(Resources["LBL_LOADING"], MaskType.None);
                    byte[] lstinventaireArray = await WebDataServices.Instance.GetAsync<byte[]>("/roadmap/getreportlastinventory?idServices=" + idServices);
                    // An empty or null response raises lastInventory and writes no file.
                    if (lstinventaireArray == null || lstinventaireArray.Length == 0)
                    { 
                        OnLastInventory();
                        return;
                    }

                    if (lstinventaireArray.Length >0)
                    {
                        if (!System.IO.Directory.Exists(Extension.pdfPath))
                        {
                            System.IO.Directory.CreateDirectory(Extension.pdfPath);
                        }
                      
                        string filename = Extension.pdfPath  + idServices + ".pdf";
                        System.IO.File.WriteAllBytes(filename, lstinventaireArray);

                        await Launcher.OpenAsync(new OpenFileRequest()
                        {
                            File = new ReadOnlyFile(filename)
                        });
                    }
                }
                catch (Exception exception)
                {
                    await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
                    
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same flow for the previsite report, which also sends the language stored in
        /// the application properties.
        /// </summary>
        async Task ExecuteLoadGetReportsPrevisiteCommand(int idServices)
        {
            IsBusy = true;

            try
            {                
                try
                {
                    UserDialogs.Instance.ShowLoading(Resources["LBL_LOADING"], MaskType.None);
                    // The stored language must be a string; a missing key throws into the catch
                    // below.
                    string selectedLang = (string)Application.Current.Properties["language"];
                    // For example, idServices 42 and a stored language X request
                    // "/roadmap/GetReportPrevisite?idServices=42&lang=X".
                    byte[] rappelConsignesArray = await WebDataServices.Instance.GetAsync<byte[]>("/roadmap/GetReportPrevisite?idServices=" + idServices.ToString() + "&lang=" + selectedLang);
                    if (rappelConsignesArray == null || rappelConsignesArray.Length == 0)
                    {
                        OnPrevisite();
                        return;
                    }
                    if (rappelConsignesArray.Length > 0)
                    {
                        if (!System.IO.Directory.Exists(Extension.pdfPath))
                        {
                            System.IO.Directory.CreateDirectory(Extension.pdfPath);
                        }
                        string filename = Extension.pdfPath + idServices + ".pdf";
                        System.IO.File.WriteAllBytes(filename, rappelConsignesArray);
                        await Launcher.OpenAsync(new OpenFileRequest()
                        {
                            File = new ReadOnlyFile(filename)
                        });
                    }  
                }
                catch (Exception exception)
                {
                    await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
                }
            }
            finally
            {
                // Hides the loading mask after success, an empty report or an error alike.
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
            }
        }  
    }
}
