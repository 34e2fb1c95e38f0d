/*
 * Builds the vocabulary that a group's state equation is parsed with: "*" picks the worse rating
 * and "+" the better one. The methods best and worse take any number of arguments, the five rating
 * names are constants, and each device name is a constant that reads that device's current rating.
 * Group passes its device list here once, when it builds its interpreter.
 */
using Tormeno.Net.Gears.Script;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM {
  internal static class ScriptApi
  {
    public static iApi<Rating> makeApi(IEnumerable<Tormeno.Net.Service.DM.Device> dev_list) {
      var api = new Api<Rating>();
      // Mul has precedence 10 and Add has 9.
      api.registerOperator("*", new Mul());
      api.registerOperator("+", new Add());
      api.registerMethod("best", new Best());
      api.registerMethod("worse", new Worse());
      api.registerConstant("ok", new Const(Rating.Ok));
      api.registerConstant("warn", new Const(Rating.Warn));
      api.registerConstant("fail", new Const(Rating.Fail));
      api.registerConstant("alarm", new Const(Rating.Alarm));
      api.registerConstant("unknown", new Const(Rating.Unknown));

      // Device names share the constant namespace with the rating names above.
      foreach(var device in dev_list)
        api.registerConstant(device.Name, new Device(device));

      return api;
    }

    #region iVariable
    /// <summary>
    /// Wraps a live device, not a snapshot. Every read of Value builds a new node from
    /// device.IntegralRating, so each run of the script sees that device's latest rating.
    /// </summary>
    private class Device : iVariable<Rating>, iAggregate<Rating>
    {
      private Tormeno.Net.Service.DM.Device device;

      public Device(Tormeno.Net.Service.DM.Device dev) {
        device = dev;
      }

      public iNode<Rating> Value
      {
        get { return new ValueNode<Rating>(device.IntegralRating); }
        // Device constants are read-only inside a script, and assigning one throws.
        set { throw new NotSupportedException();}
      }

      public iNode<Rating> select(string item_name)
      {
        // A device has no sub-items, so member selection throws. Const instead returns null.
        throw new NotSupportedException();
      }
    }

    private class Const : iVariable<Rating>, iAggregate<Rating>
    {
      public Const(Rating r) {
        Value = new ValueNode<Rating>(r);
      }

      public iNode<Rating> Value { get; set; }
      public iNode<Rating> select(string item_name)
      {
        return null;
      }
    }
    #endregion

    #region iBinaryOperator
    private class Mul : iBinaryOperator<Rating>
    {
      public int Precedence { get { return 10; } }

      public iNode<Rating> calc(iNode<Rating> a, iNode<Rating> b)
      {
        Rating lhs = a.evaluate();
        Rating rhs = b.evaluate();

        return new ValueNode<Rating>(Rating.Worse(lhs, rhs));
      }
    }

    private class Add : iBinaryOperator<Rating>
    {
      public int Precedence { get { return 9; } }

      public iNode<Rating> calc(iNode<Rating> a, iNode<Rating> b)
      {
        return new ValueNode<Rating>(Rating.Best(a.evaluate(), b.evaluate()));
      }
    }

    private class Best : iMethod<Rating>
    {
      public int ArgsCount { get { return -1; } }

      public iNode<Rating> invoke(IList<iNode<Rating>> args)
      {
        // Starting from the first argument; best() of no arguments is Ok.
        var res = args.Count > 0 ? args[0].evaluate() : Rating.Ok;
        for (int i = 1; i < args.Count; i++) {
          res = Rating.Best(res, args[i].evaluate());
        }

        return new ValueNode<Rating>(res);
      }
    }

    private class Worse : iMethod<Rating>
    {
      public int ArgsCount { get { return -1; } }

      public iNode<Rating> invoke(IList<iNode<Rating>> args)
      {
        // Starting from Ok, the lowest level, leaves the result unchanged for any argument list.
        // worse() with no arguments is Ok, matching best().
        var res = Rating.Ok;
        foreach (var arg in args) {
          res = Rating.Worse(res, arg.evaluate());
        }

        return new ValueNode<Rating>(res);
      }
    }
    #endregion
  }
}
