// Builds the device-flow endpoints from the command-line configuration and serves them until
// shutdown.
AuthServer.AuthorizationServer.Build(args).Run();
