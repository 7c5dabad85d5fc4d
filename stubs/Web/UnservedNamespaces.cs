// Stands in for the namespaces of two push-notification libraries (CorePush.Google,
// FirebaseAdmin.Messaging) that no registry here serves: authenticationController.CustomerRegistration.cs
// imports them and uses no type of theirs.
namespace CorePush.Google { }
namespace FirebaseAdmin.Messaging { }
