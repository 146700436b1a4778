// Stand-in for MonoMod's IL hooks (IL.*, MonoMod.Cil): the manipulator of IL.Spear.HitSomething
// runs when it is added, on a context whose real Mono.Cecil instruction list stands for the food
// check in the stand-in's Spear.HitSomething; ILCursor moves, matches and emits on that list, and
// the stand-in's HitSomething obeys what was emitted by walking the list.
using System;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    /// <summary>
    /// Stands in for MonoMod's IL hooks over a real Mono.Cecil body that holds the food check of
    /// Spear.HitSomething. A manipulator added to IL.Spear.HitSomething runs on that body at once.
    /// The cursor finds runs of instructions and inserts new ones at its index. SkipsFood then
    /// walks the changed list for the creature hit: it pushes that creature for each local load,
    /// tests types, follows branches and calls stored delegates. It returns false when a
    /// non-delegate call is reached, and true when it gets to the return.
    /// </summary>
    public enum MoveType { After }

    public class ILLabel
    {
        public Instruction Target;
        public ILLabel(Instruction target) { Target = target; }
    }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);
        public readonly MethodBody Body;
        public readonly List<Delegate> Delegates = new List<Delegate>();
        public ILContext(MethodBody body) { Body = body; }
        public Mono.Collections.Generic.Collection<Instruction> Instrs => Body.Instructions;
    }

    public class ILCursor
    {
        public ILContext Context;
        public int Index;
        public ILCursor(ILContext context) { Context = context; }
        private Mono.Collections.Generic.Collection<Instruction> Instrs => Context.Instrs;

        /// <summary>Finds the next run of instructions that the predicates match one by one, and moves before or after it.</summary>
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int start = Index; start + predicates.Length <= Instrs.Count; start++)
            {
                bool all = true;
                for (int k = 0; k < predicates.Length && all; k++) all = predicates[k](Instrs[start + k]);
                if (!all) continue;
                Index = moveType == MoveType.After ? start + predicates.Length : start;
                return true;
            }
            return false;
        }

        private void Insert(Instruction instr) { Instrs.Insert(Index, instr); Index++; }
        public ILCursor Emit(OpCode opcode, int operand)
        {
            Insert(opcode.OperandType == OperandType.InlineVar || opcode.OperandType == OperandType.ShortInlineVar
                ? Instruction.Create(opcode, Context.Body.Variables[operand]) : Instruction.Create(opcode, operand));
            return this;
        }
        public ILCursor Emit(OpCode opcode, ILLabel label) { Insert(Instruction.Create(opcode, label.Target)); return this; }

        /// <summary>Emits a call that invokes the delegate on the values on the stack.</summary>
        public ILCursor EmitDelegate<T>(T del) where T : Delegate
        {
            Context.Delegates.Add(del);
            var module = Context.Body.Method.Module;
            // Unlike MonoMod, which emits a real invocation of the delegate, this only emits a
            // call to a named reference whose index SkipsFood uses to find the stored delegate.
            var invoke = new MethodReference("Delegate" + (Context.Delegates.Count - 1), Context.Body.Method.ReturnType, Context.Body.Method.DeclaringType);
            Insert(Instruction.Create(OpCodes.Call, invoke));
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdloc(this Instruction instr, int index)
            => (instr.OpCode == OpCodes.Ldloc || instr.OpCode == OpCodes.Ldloc_S) && instr.Operand is VariableDefinition v && v.Index == index;
        public static bool MatchIsinst<T>(this Instruction instr)
            => instr.OpCode == OpCodes.Isinst && instr.Operand is TypeReference t && t.FullName == typeof(T).FullName;
        public static bool MatchBrtrue(this Instruction instr, out ILLabel label)
        {
            bool ok = (instr.OpCode == OpCodes.Brtrue || instr.OpCode == OpCodes.Brtrue_S) && instr.Operand is Instruction;
            label = ok ? new ILLabel((Instruction)instr.Operand) : null;
            return ok;
        }
    }
}

namespace IL
{
    using MonoMod.Cil;

    public static class Spear
    {
        private static readonly ModuleDefinition module = ModuleDefinition.CreateModule("Stand-in", ModuleKind.Dll);
        private static ILContext context = NewContext();

        /// <summary>
        /// The food check of HitSomething: local 4 is the creature hit; a GarbageWorm gives no food.
        /// <code>ldloc 4; isinst GarbageWorm; brtrue NoFood; call AddFood; NoFood: ret</code>
        /// </summary>
        private static ILContext NewContext()
        {
            var declaring = new TypeDefinition("", "Spear", TypeAttributes.Public, module.TypeSystem.Object);
            module.Types.Add(declaring);
            var method = new MethodDefinition("HitSomething", MethodAttributes.Public, module.TypeSystem.Boolean);
            declaring.Methods.Add(method);
            var body = method.Body;
            for (int i = 0; i < 5; i++) body.Variables.Add(new VariableDefinition(module.TypeSystem.Object));
            var ret = Instruction.Create(OpCodes.Ret);
            body.Instructions.Add(Instruction.Create(OpCodes.Ldloc, body.Variables[4]));
            body.Instructions.Add(Instruction.Create(OpCodes.Isinst, new TypeReference("", "GarbageWorm", module, module.TypeSystem.CoreLibrary)));
            body.Instructions.Add(Instruction.Create(OpCodes.Brtrue, ret));
            body.Instructions.Add(Instruction.Create(OpCodes.Call, new MethodReference("AddFood", module.TypeSystem.Void, declaring)));
            body.Instructions.Add(ret);
            return new ILContext(body);
        }

        /// <summary>
        /// Unlike MonoMod, removing any manipulator here drops every change by building a fresh
        /// body, rather than undoing only that one.
        /// </summary>
        public static event ILContext.Manipulator HitSomething { add => value(context); remove => context = NewContext(); }

        /// <summary>Walks the food check for the creature hit: true when it branches past the food.</summary>
        internal static bool SkipsFood(global::Creature hit)
        {
            var stack = new Stack<object>();
            var instrs = context.Instrs;
            for (int i = 0; i < instrs.Count; i++)
            {
                Instruction ins = instrs[i];
                if (ins.OpCode == OpCodes.Ldloc || ins.OpCode == OpCodes.Ldloc_S) stack.Push(hit);
                else if (ins.OpCode == OpCodes.Isinst)
                {
                    object o = stack.Pop();
                    Type t = typeof(global::Creature).Assembly.GetType(((TypeReference)ins.Operand).FullName);
                    stack.Push(o != null && t != null && t.IsInstanceOfType(o) ? o : null);
                }
                else if (ins.OpCode == OpCodes.Brtrue || ins.OpCode == OpCodes.Brtrue_S)
                {
                    object o = stack.Pop();
                    if (o is bool b ? b : o != null) i = instrs.IndexOf((Instruction)ins.Operand) - 1;
                }
                else if (ins.OpCode == OpCodes.Call && ins.Operand is MethodReference m && m.Name.StartsWith("Delegate"))
                {
                    Delegate d = context.Delegates[int.Parse(m.Name.Substring("Delegate".Length))];
                    stack.Push(d.DynamicInvoke(stack.Pop()));
                }
                else if (ins.OpCode == OpCodes.Call) return false;
                else if (ins.OpCode == OpCodes.Ret) return true;
            }
            return true;
        }
    }
}
