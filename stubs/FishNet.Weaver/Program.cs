// Stand-in for FishNet's build step, which rewrites RPC methods after compiling. Here:
// - a [ServerRpc] method whose last parameter is a NetworkConnection gets the local client's
//   connection there when it is called with none (the caller is the sender);
// - a [TargetRpc] method returns at once unless its target (first parameter) is the local client.
// The assembly is marked once woven, so a second run changes nothing.
// Usage: FishNet.Weaver <assembly.dll> [reference folder ...]
using System;
using System.IO;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Client;
using Mono.Cecil;
using Mono.Cecil.Cil;

const string Marker = "FishNet.Weaver";
var path = args[0];
var resolver = new DefaultAssemblyResolver();
foreach (var dir in args.Skip(1).Where(Directory.Exists)) resolver.AddSearchDirectory(dir);
var symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
using var assembly = AssemblyDefinition.ReadAssembly(path,
    new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver });
if (assembly.CustomAttributes.Any(a => a.ConstructorArguments.Count == 2 && Marker.Equals(a.ConstructorArguments[0].Value)))
{
    Console.WriteLine($"FishNet.Weaver: {Path.GetFileName(path)} zaten işlenmiş.");
    return 0;
}

var module = assembly.MainModule;
var clientManager = module.ImportReference(typeof(InstanceFinder).GetProperty(nameof(InstanceFinder.ClientManager))!.GetMethod);
var connection = module.ImportReference(typeof(ClientManager).GetProperty(nameof(ClientManager.Connection))!.GetMethod);
var isLocal = module.ImportReference(typeof(NetworkConnection).GetProperty(nameof(NetworkConnection.IsLocalClient))!.GetMethod);
var woven = 0;

foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
{
    var il = method.Body.GetILProcessor();
    var first = method.Body.Instructions[0];
    if (Has(method, "FishNet.Object.ServerRpcAttribute") && method.Parameters.Count > 0 && IsConnection(method.Parameters[^1]))
    {
        // if (sender == null) sender = InstanceFinder.ClientManager.Connection;
        var sender = method.Parameters[^1];
        il.InsertBefore(first, il.Create(OpCodes.Ldarg, sender));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
        il.InsertBefore(first, il.Create(OpCodes.Call, clientManager));
        il.InsertBefore(first, il.Create(OpCodes.Callvirt, connection));
        il.InsertBefore(first, il.Create(OpCodes.Starg, sender));
        woven++;
    }
    else if (Has(method, "FishNet.Object.TargetRpcAttribute") && method.Parameters.Count > 0 && IsConnection(method.Parameters[0]))
    {
        // if (!target.IsLocalClient) return;
        il.InsertBefore(first, il.Create(OpCodes.Ldarg, method.Parameters[0]));
        il.InsertBefore(first, il.Create(OpCodes.Callvirt, isLocal));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
        il.InsertBefore(first, il.Create(OpCodes.Ret));
        woven++;
    }
}

var metadata = new TypeReference("System.Reflection", "AssemblyMetadataAttribute", module, module.TypeSystem.CoreLibrary);
var ctor = new MethodReference(".ctor", module.TypeSystem.Void, metadata) { HasThis = true };
ctor.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
ctor.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
var mark = new CustomAttribute(ctor);
mark.ConstructorArguments.Add(new CustomAttributeArgument(module.TypeSystem.String, Marker));
mark.ConstructorArguments.Add(new CustomAttributeArgument(module.TypeSystem.String, woven.ToString()));
assembly.CustomAttributes.Add(mark);
assembly.Write(new WriterParameters { WriteSymbols = symbols });
Console.WriteLine($"FishNet.Weaver: {Path.GetFileName(path)} içinde {woven} RPC işlendi.");
return 0;

static bool Has(MethodDefinition m, string attribute) => m.CustomAttributes.Any(a => a.AttributeType.FullName == attribute);

static bool IsConnection(ParameterDefinition p) => p.ParameterType.FullName == "FishNet.Connection.NetworkConnection";
