/*
 * A simulated peleng source that also supplies receiver info and a channel table; bind plugs it
 * into a nav driver as all three providers. Unless ManualMode is set, tick adds up elapsed
 * milliseconds. Every 1000 ms it re-rolls the state and rating by weighted roulette, and every 100
 * ms it may queue random pelengs. The queue holds up to 16 entries, and poll hands them out and
 * then clears them.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Driver.Server.Nav{

// -----------------------------------------------------------------

public class PelengFountain : iPelengProvider, iReceiverInfo, iSyncObject
{
    public const int cPelengQueueSize = 16;

    public PelengFountain()
    {
        ManualMode = false;

        // Channels initially refers to the private list, and generatePeleng always draws from that
        // list even if Channels is reassigned. Ten channels get IDs 1 to 10 and frequencies
        // 111000000 + i*50000, so channel 10 is 111450000.
        Channels = channels;
        for (int i = 0; i < 10; i++)
            channels.Add( new ChannelTableItem() { ChannelID = i + 1, Frequency = (uint)(111000000 + i * 50000) });

        this.VID = 371;
        this.PelengInterfaceVersion = 1;
        this.Straw = 0;
        this.Rating  = ComplexStatus.eRating.Ok;
        this.State = ComplexStatus.eComplexState.On;

        this.StateRouletteOption = new KeyValuePair<ComplexStatus.eComplexState, float>[]
        {
            new KeyValuePair<ComplexStatus.eComplexState, float>( ComplexStatus.eComplexState.On, 0.9f),
            new KeyValuePair<ComplexStatus.eComplexState, float>( ComplexStatus.eComplexState.Off, 0.1f),
        };

        this.RankRouletteOption = new KeyValuePair<ComplexStatus.eRating, float>[]
        {
            new KeyValuePair<ComplexStatus.eRating, float>( ComplexStatus.eRating.Ok, 0.5f),
            new KeyValuePair<ComplexStatus.eRating, float>( ComplexStatus.eRating.Warning, 0.2f),
            new KeyValuePair<ComplexStatus.eRating, float>( ComplexStatus.eRating.Alarm, 0.2f),
            new KeyValuePair<ComplexStatus.eRating, float>( ComplexStatus.eRating.None, 0.1f),
        };

        this.NewPelengProbability = 0.1f;
    }

    public void bind(iNavDriver drv)
    {
        drv.InfoProvider = this;
        drv.PelengProvider = this;
        drv.ChannelTableProvider =  Channels;
    }

    public event Action<PelengFountain >  onPoll;

    public IEnumerable< KeyValuePair<  ComplexStatus.eComplexState, float>>  StateRouletteOption { get; set; }
    public IEnumerable< KeyValuePair<  ComplexStatus.eRating, float>>  RankRouletteOption { get; set; }
    
    public float NewPelengProbability { get; set; }
    public bool ManualMode { get; set; }

    public bool addPeleng(float angle, uint freq, byte channel, sbyte level)
    {
        // When the queue is full the new peleng is dropped and false is returned; queued entries
        // are kept.
        if ( pelengs.Count >= cPelengQueueSize) return false;

        var  p = new Peleng(){angle = angle, channel = channel, frequency = freq, level = level};
        pelengs.Add( p);

        return true;
    }

    public IEnumerable<ChannelTableItem> Channels { get; set; }
    public int VID { get; set; }
    public int PelengInterfaceVersion { get; set; }
    public uint Straw { get; set; }
    public ComplexStatus.eRating Rating { get; set; }
    public ComplexStatus.eComplexState State { get; set; }

    /// <summary>
    /// The clear and onPoll run only after the caller enumerates to the end, so a poll that is
    /// never enumerated, or stopped early, leaves the queue intact.
    /// </summary>
    IEnumerable<Peleng> iPelengProvider.poll()
    {
        foreach ( var p in pelengs) yield return p;

        pelengs.Clear();

        onPoll?.Invoke( this);
    }

    public void tick(int  dt)
    {
        if ( ManualMode) return;

        timer1s +=dt;

        // Subtracting instead of resetting keeps the remainder: dt 250 gives one peleng attempt
        // and leaves 150. Even so, at most one event fires per tick.
        if ( timer1s >= 1000)
        {
            timer1s -= 1000;
            generateStatus();
        }

        timer100ms +=dt;

        if ( timer100ms >= 100 )
        {
            timer100ms -= 100;
            generatePeleng();
        }
    }

    // ------------

    private int timer1s,  timer100ms;
    private readonly List<ChannelTableItem> channels = new List<ChannelTableItem>();
    private readonly List<Peleng> pelengs =  new List<Peleng>( cPelengQueueSize);
    private System.Random rnd = new Random((int)DateTime.Now.Ticks);

    private void generatePeleng()
    {
        // Proceeds with probability NewPelengProbability (0.1 by default) and then adds 0, 1 or 2
        // pelengs.
        if ( rnd.NextDouble() > NewPelengProbability) return;

        int  cnt = rnd.Next( 3);

        for ( int i = 0; i < cnt; i++)
        {
            var  chan = channels  [ rnd.Next( channels.Count)];

            // The angle falls in [0,359) and the level in -120..19.
            addPeleng( (float)rnd.NextDouble() * 359, chan.Frequency, (byte)chan.ChannelID, (sbyte) rnd.Next( -120, +20));
        }
    }

    private void generateStatus()
    {
        ComplexStatus.eComplexState new_state;

        if ( roulette( StateRouletteOption, out new_state))
            State = new_state;

        ComplexStatus.eRating  new_rank;

        if ( roulette( RankRouletteOption, out new_rank))
            this.Rating = new_rank;
    }

    /// <summary>
    /// Draws a number in [0,1) and subtracts the weights in order; the first option that brings it
    /// to 0 or below wins. A draw of 0.65 against Ok 0.5 and Warning 0.2 leaves 0.15 and then
    /// -0.05, so Warning is chosen. If the weights add up to less than the draw, it returns false
    /// and the caller keeps its old value.
    /// </summary>
    private bool roulette<T>(IEnumerable<KeyValuePair< T, float>>  opt, out T  val)
    {
        float  val_f = (float)rnd.NextDouble();

        foreach ( var v in opt)
        {
            val_f -= v.Value;
            if ( val_f <= 0)
            {
                val = v.Key; return true;
            }
        }
        val =  default(T); 
        return false;
    }
}

// -----------------------------------------------------------------

}
