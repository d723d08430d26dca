// Stand-in for the PlayFab client SDK (namespace PlayFab): each call goes to the in-process game server
// (PlayFabServer) and answers exactly once, on a later frame, on the main thread.
using System;
using PlayFab.ClientModels;
using UnityEngine.Hosting;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        /// <summary>
        /// These members are numbered from zero here, while PlayFab's error codes have their own
        /// fixed numbers, so casting one to int gives other values.
        /// </summary>
        ConnectionError,
        NotAuthenticated,
        AccountNotFound,
        ItemNotFound,
        WrongVirtualCurrency,
        WrongPrice,
        InsufficientFunds,
        InvalidReceipt,
        CloudScriptNotFound
    }

    public class PlayFabError
    {
        /// <summary>
        /// Only the code is carried here; PlayFab's error also has a message, an HTTP status and
        /// details.
        /// </summary>
        public PlayFabErrorCode Error;
    }

    public static class PlayFabSettings
    {
        public static string TitleId = PlayFabServer.TitleId;
    }

    public static class PlayFabClientAPI
    {
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.Login(request));
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.GetCatalog(request));
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.GetInventory());
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.Purchase(request));
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.UpdateData(request));
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.GetData(request));
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.RunCloudScript(request));
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send(resultCallback, errorCallback, () => PlayFabServer.ValidateReceipt(request));
        }

        static void Send<T>(Action<T> resultCallback, Action<PlayFabError> errorCallback, Func<T> handle)
        {
            bool offline = PlayFabServer.Offline;
            Later.Call(() =>
            {
                T result;
                try
                {
                    if (offline) throw new PlayFabServer.Refusal(PlayFabErrorCode.ConnectionError);
                    result = handle();
                }
                catch (PlayFabServer.Refusal r)
                {
                    if (errorCallback != null) errorCallback(new PlayFabError { Error = r.Code });
                    return;
                }
                if (resultCallback != null) resultCallback(result);
            });
        }
    }
}
