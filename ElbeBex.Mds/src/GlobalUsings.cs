// Two helpers share the name MdsHelper: the tool's own (ElbeBex.Mds.Drivers: oscilloscope, RRU
// control, serial numbers) and Net.Services.Mds' display names. Files that import both
// namespaces mean the tool's own; display names are reached as extension calls or qualified.
global using MdsHelper = ElbeBex.Mds.Drivers.MdsHelper;
