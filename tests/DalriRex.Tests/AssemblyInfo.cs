using Xunit;

// The drivers, the Modbus link and the MES client are singletons over one device each.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
