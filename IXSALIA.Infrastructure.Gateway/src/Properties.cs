using System.Runtime.CompilerServices;

// The single-connection sample gateway declares its objects through RabbitAdmin.
[assembly: InternalsVisibleTo("Sample.Configuration.AMQP")]
