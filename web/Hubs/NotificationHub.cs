using Microsoft.AspNetCore.SignalR;

namespace Controller.Hubs
{
    // The hub the controller's notifications go out on.
    public class NotificationHub : Hub
    {
    }
}
