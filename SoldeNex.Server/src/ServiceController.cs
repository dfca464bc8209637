/*
 * Looks up an installed Windows service by exact name and pauses or resumes it only when its
 * current state allows. Each check first waits up to ten seconds for a matching pending state to
 * settle into its final state, then compares the service's status with the required state.
 */
using System;
using System.ServiceProcess;

namespace SoldeNex.Server
{
  public class ServiceController
  {

    #region Pause, Continue

    public void Pause()
    {
      // Pause runs when the service is Running, either already or once a pending start or continue
      // has settled.
      if (IsInStatusOrPending(ServiceControllerStatus.Running, ServiceControllerStatus.StartPending) ||
          IsInStatusOrPending(ServiceControllerStatus.Running, ServiceControllerStatus.ContinuePending))
      {
        service.Pause();
      }
    }

    public void Continue()
    {
      if (IsInStatusOrPending(ServiceControllerStatus.Paused, ServiceControllerStatus.PausePending))
      {
        service.Continue();
      }
    }

    #endregion


    #region Status Handling

    public bool IsInStatusOrPending(ServiceControllerStatus status, ServiceControllerStatus pendingStatus)
    {
      WaitForPendingStatus(pendingStatus);
      return IsInStatus(status);
    }
    public void WaitForPendingStatus(ServiceControllerStatus status)
    {
      if (service.Status == status)
      {
        // WaitForStatus throws a System.ServiceProcess.TimeoutException if the settled state is
        // not reached within PendingWaitTime.
        service.WaitForStatus(SettledStatusOf(status), PendingWaitTime);
      }
    }
    private static ServiceControllerStatus SettledStatusOf(ServiceControllerStatus pendingStatus)
    {
      switch (pendingStatus)
      {
        case ServiceControllerStatus.StartPending:
        case ServiceControllerStatus.ContinuePending:
          return ServiceControllerStatus.Running;
        case ServiceControllerStatus.PausePending:
          return ServiceControllerStatus.Paused;
        case ServiceControllerStatus.StopPending:
          return ServiceControllerStatus.Stopped;
        default:
          // A state that is not pending maps to itself, so waiting on Running when the service is
          // already Running returns at once.
          return pendingStatus;
      }
    }
    public bool IsInStatus(ServiceControllerStatus status)
    {
      return service.Status == status;
    }

    #endregion


    #region Constructor

    public ServiceController(String serviceName)
    {
      foreach (System.ServiceProcess.ServiceController controller in System.ServiceProcess.ServiceController.GetServices())
      {
        // Names are compared case-sensitively.
        if (controller.ServiceName == serviceName)
        {
          service = controller;
          break;
        }
      }

      if (service == null)
      {
        throw new ArgumentException("The specified service could not be found", "serviceName");
      }
    }

    #endregion


    #region Fields

    private readonly System.ServiceProcess.ServiceController service;
    private static readonly TimeSpan PendingWaitTime = TimeSpan.FromSeconds(10);

    #endregion

  }
}
