// Stand-in for the Acr.UserDialogs library (not served by any registry here): the members the app
// calls, nothing more. The dialogs themselves are shown by whoever sets UserDialogs.Instance (the host).
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Black
    }

    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";

        public ConfirmConfig SetMessage(string message) { Message = message; return this; }
        public ConfirmConfig SetTitle(string title) { Title = title; return this; }
        public ConfirmConfig SetOkText(string okText) { OkText = okText; return this; }
        public ConfirmConfig SetCancelText(string cancelText) { CancelText = cancelText; return this; }
    }
}
