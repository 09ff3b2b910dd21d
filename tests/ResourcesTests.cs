/*
 * Checks that a view model's Resources indexer returns the text for App.CurrentLanguage at each
 * read, and that a CultureChangedMessage sent through MessagingCenter raises PropertyChanged for
 * "Item[]".
 */
using System.Collections.Generic;
using APPSaisieFrais;
using APPSaisieFrais.Localization;
using APPSaisieFrais.ViewModels;
using Xamarin.Forms;
using Xunit;

public class ResourcesTests
{
    [Fact]
    public void ResourcesGiveTheTextOfTheCurrentLanguageAndFollowCultureChangedMessage()
    {
        var viewModel = new CostPageViewModel("1");
        var changed = new List<string>();
        viewModel.Resources.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
        try
        {
            App.CurrentLanguage = null;
            Assert.Equal("Annuler", viewModel.Resources["BTN_CANCEL"]);
            App.CurrentLanguage = "ES";
            Assert.Equal("Cancelar", viewModel.Resources["BTN_CANCEL"]);
            App.CurrentLanguage = "IT";
            MessagingCenter.Send<object, CultureChangedMessage>(this, string.Empty, new CultureChangedMessage("IT"));
            Assert.Equal("Annulla", viewModel.Resources["BTN_CANCEL"]);
            // Exactly one change was raised, by the message; setting CurrentLanguage alone raised
            // none.
            Assert.Equal(new[] { "Item[]" }, changed);
        }
        finally
        {
            // Resetting the static language keeps later tests from starting in Italian.
            App.CurrentLanguage = null;
        }
    }
}
