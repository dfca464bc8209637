/*
 * Security settings as named string parameters, plus a password expiration update given in days
 * and a check of an IP list string.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the security presenter.
    /// </summary>
    public interface ISecurityPresenter : IPresenter
    {
        string GetParameter(string parameterName);
        void SetParameter(string parameterName, string value);
        void UpdateUserPasswordExpirationDate(int durationDays);
        bool ValidateIpList(string ipList);
    }
}
