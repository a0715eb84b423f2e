// Stand-in for MonoMod.Cil's IL cursor and matchers, over Harmony's CodeInstruction.
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace MonoMod.Cil;

/// <summary>
/// Holds only the flat instruction list of one Harmony transpiler pass, unlike MonoMod's ILContext,
/// which wraps the whole method body with its variables and labels.
/// </summary>
public class ILContext(List<CodeInstruction> instrs)
{
    public delegate void Manipulator(ILContext il);

    public readonly List<CodeInstruction> Instrs = instrs;
}

public class ILCursor(ILContext context)
{
    public int Index { get; set; }

    // Moves to the first place from Index on where the predicates match in a row.
    public void GotoNext(params Func<CodeInstruction, bool>[] predicates)
    {
        for (var i = Index; i + predicates.Length <= context.Instrs.Count; i++)
        {
            if (predicates.Select((predicate, j) => predicate(context.Instrs[i + j])).All(match => match))
            {
                Index = i;
                return;
            }
        }
        throw new KeyNotFoundException("GotoNext found no match");
    }

    public void Emit(Mono.Cecil.Cil.OpCode opcode)
    {
        // Only opcodes without an operand can be emitted here; MonoMod's cursor also has Emit
        // overloads that take an operand.
        context.Instrs.Insert(Index++, new CodeInstruction((OpCode)typeof(OpCodes).GetField(opcode.Code.ToString()).GetValue(null)));
    }

    public void EmitDelegate<T>(T cb) where T : Delegate
    {
        context.Instrs.Insert(Index++, CodeInstruction.CallClosure(cb));
    }
}

public static class ILPatternMatchingExt
{
    public static bool MatchLdcI4(this CodeInstruction instr, int value) => instr.LoadsConstant(value);
    public static bool MatchConvR4(this CodeInstruction instr) => instr.opcode == OpCodes.Conv_R4;
    public static bool MatchMul(this CodeInstruction instr) => instr.opcode == OpCodes.Mul;
    public static bool MatchAdd(this CodeInstruction instr) => instr.opcode == OpCodes.Add;
    public static bool MatchLdarg(this CodeInstruction instr, int index) => instr.IsLdarg(index);
    public static bool MatchLdfld<T>(this CodeInstruction instr, string name) => instr.LoadsField(AccessTools.Field(typeof(T), name));
    public static bool MatchCallvirt<T>(this CodeInstruction instr, string name) => Calls<T>(instr, OpCodes.Callvirt, name);
    public static bool MatchCallOrCallvirt<T>(this CodeInstruction instr, string name) => Calls<T>(instr, OpCodes.Call, name) || Calls<T>(instr, OpCodes.Callvirt, name);
    public static bool MatchLdloc(this CodeInstruction instr, int index) => instr.MatchLdloc(out var found) && found == index;
    public static bool MatchLdloc(this CodeInstruction instr, out int index) => MatchLocal(instr, "ldloc", out index);
    public static bool MatchStloc(this CodeInstruction instr, out int index) => MatchLocal(instr, "stloc", out index);

    public static bool MatchLdcR4(this CodeInstruction instr, out float value)
    {
        value = instr.operand as float? ?? 0f;
        return instr.opcode == OpCodes.Ldc_R4;
    }

    static bool Calls<T>(CodeInstruction instr, OpCode opcode, string name) => instr.opcode == opcode && instr.operand is MethodInfo method && method.DeclaringType == typeof(T) && method.Name == name;

    // Any form of the opcode (ldloc.0, ldloc.s, ldloc), not ldloca.
    static bool MatchLocal(CodeInstruction instr, string name, out int index)
    {
        index = instr.opcode.Name.Split('.')[0] == name ? instr.LocalIndex() : -1;
        return index >= 0;
    }
}
