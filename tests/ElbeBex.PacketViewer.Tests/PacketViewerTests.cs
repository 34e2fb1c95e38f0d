/*
 * Tests the packet tracer's user-written filter and classifier expressions and its traffic
 * statistics. Each test builds trace entries with Packet. For the filter and classifier, it
 * captures the delegate the view model publishes after ExecuteExpression and calls it directly.
 * For the statistics, it drives TraceStat with explicit tick durations. No state is shared between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net;
using Xunit;

namespace ElbeBex.PacketViewer.Tests
{
    /// <summary>
    /// The tracer's filter and classifier lines (user Python compiled by IronPython) and its rx/tx
    /// statistics window.
    /// </summary>
    public class PacketViewerTests
    {
        /// <summary>
        /// Wraps a PacketView in a trace entry with the given direction. Size defaults to 10 bytes
        /// and the type to Command, so most tests only name the endpoints and the direction.
        /// </summary>
        static PacketTraceInfo Packet(string sender, string recipient, PacketTraceInfo.eDirection dir, int size = 10,
            PacketView.eType type = PacketView.eType.Command)
        {
            return new PacketTraceInfo(new PacketView { sender = sender, recipient = recipient, size = size, type = type }, dir);
        }

        [Fact]
        public void Filter_keeps_matching_packets_drops_the_rest_and_a_broken_expression_reports_its_error()
        {
            var vm = new FilterCmdLineViewModel(null);
            Predicate<dynamic> filter = null;
            // The compiled predicate arrives only through OnFilterChanged, so the subscription
            // must exist before ExecuteExpression. If nothing is published, filter stays null and
            // the first call below throws.
            vm.OnFilterChanged.Subscribe(f => filter = f);

            vm.ExpressionSource = "pkt.isIn and pkt.sender == 'a'";
            vm.ExecuteExpression();

            Assert.Null(vm.Error);
            // Checks three cases: an Rx packet from "a" passes, a Tx packet from "a" fails isIn,
            // and an Rx packet from "c" fails the sender test.
            Assert.True(filter(Packet("a", "b", PacketTraceInfo.eDirection.Rx)));
            Assert.False(filter(Packet("a", "b", PacketTraceInfo.eDirection.Tx)));
            Assert.False(filter(Packet("c", "b", PacketTraceInfo.eDirection.Rx)));
            Assert.Contains("pkt.isIn and pkt.sender == 'a'", vm.ExpressionSourceHistory);

            // The unbalanced parenthesis fails to compile. The test expects a non-blank Error and
            // no history entry for the failed source.
            vm.ExpressionSource = "pkt.isIn and (";
            vm.ExecuteExpression();
            Assert.False(string.IsNullOrWhiteSpace(vm.Error));
            Assert.DoesNotContain("pkt.isIn and (", vm.ExpressionSourceHistory);
        }

        [Fact]
        public void Classifier_puts_packets_of_the_reference_session_in_its_class()
        {
            var vm = new ClassifierCmdLineViewModel(null);
            Func<dynamic, dynamic, bool> classifier = null;
            vm.OnClassifierChanged.Subscribe(c => classifier = c);

            // The classifier delegate takes two packets; the calls below pass the reference entry
            // first.
            vm.ExpressionSource = "pkt.isOneSession(ref)";
            vm.ExecuteExpression();

            var reference = Packet("a", "b", PacketTraceInfo.eDirection.Tx);
            // The reply direction with swapped endpoints belongs to the reference's session, while
            // a packet to a different recipient does not.
            Assert.True(classifier(reference, Packet("b", "a", PacketTraceInfo.eDirection.Rx)));
            Assert.False(classifier(reference, Packet("a", "c", PacketTraceInfo.eDirection.Tx)));
        }

        [Fact]
        public void Default_classifier_pairs_a_request_with_its_reply()
        {
            // With no expression executed, CurrentClassifier is the default one. It pairs these
            // entries through their shared pid "7", swapped endpoints and the reply flag on the Rx
            // side.
            var classifier = new ClassifierCmdLineViewModel(null).CurrentClassifier;
            var request = new PacketTraceInfo(new PacketView { pid = "7", sender = "a", recipient = "b" }, PacketTraceInfo.eDirection.Tx);
            Assert.True(classifier(request, new PacketTraceInfo(new PacketView { pid = "7", sender = "b", recipient = "a", reply = true }, PacketTraceInfo.eDirection.Rx)));
        }

        [Fact]
        public void Statistics_count_rx_and_tx_bytes_per_step_over_the_window()
        {
            var updates = new List<(bool rx, bool tx)>();
            // Uses a two-step window and 100 ms steps; the callback records each step's (rx, tx)
            // flags.
            var stat = new TraceStat((s, rx, tx) => updates.Add((rx, tx)), win_length: 2, update_ms: 100);

            stat.push(Packet("a", "b", PacketTraceInfo.eDirection.Rx, 10));
            stat.push(Packet("a", "b", PacketTraceInfo.eDirection.Rx, 30));
            stat.push(Packet("b", "a", PacketTraceInfo.eDirection.Tx, 5));
            // 60 is below the 100 ms step, so no update is published yet.
            stat.tick(60);
            Assert.Empty(updates);
            // 60 + 60 = 120 reaches the step: one update, with traffic both ways, rx 10 + 30 = 40
            // bytes in 2 packets, tx 5.
            stat.tick(60);
            Assert.Equal((true, true), updates.Single());
            Assert.Equal(40, stat.CurrentRxTickByteCount);
            Assert.Equal(2, stat.CurrentRxTickPacketCount);
            Assert.Equal(5, stat.CurrentTxTickByteCount);

            stat.push(Packet("a", "b", PacketTraceInfo.eDirection.Rx, 20));
            // This step carries the pushed 20 bytes; the next step carries nothing, which is why
            // the last update reports (false, false).
            stat.tick(100);
            stat.tick(100); // the first step (40) leaves the two-step window
            Assert.Equal((false, false), updates.Last());
            // The window now holds steps of 20 and 0 bytes: max 20, average (20 + 0) / 2 = 10.
            Assert.Equal(20, stat.RxStatistic.win_byte_max);
            Assert.Equal(10.0, stat.RxStatistic.win_byte_avg);
            // Absolute max keeps the 40-byte step after it left the window, and the running total
            // is 10 + 30 + 20 = 60.
            Assert.Equal(40, stat.RxStatistic.abs_byte_max);
            Assert.Equal(60, stat.RxStatistic.all_byte_count);
            Assert.Equal(1, stat.TxStatistic.all_pkt_count);
        }
    }
}
