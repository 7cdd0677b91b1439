// STAND-IN for the controller board's descaling cycle (part of the board stand-in, see
// CpuBoard.cs). Not the machine's firmware: a short cycle of a few steps that keeps its own
// state, so that galneTra's descaling screen (src/Prog/FormProg03Descaling.cs) can be run.
//   - The typed command "descaling" starts it from the machine's side; an X frame with cmd 0
//     starts it from programming ([35,'X',6,0,cmd,cs]; cmd 1 / 2 = button 1 / 2 pressed).
//   - While it runs the state byte is 21 (DescalingInProgress) and every R reply carries the
//     message 'S'/3 at [32..40]: [34] step, [35] steps, [36] message (1 = DESCALING001 ...),
//     [37..38] seconds left, big-endian (0xFFFF = no time), [39..40] the two buttons
//     (0 DONE, 1 CONTINUE, 2 FINISH, 3 REPEAT, 255 = no button).
//   - The X reply is [42,12,'X',SUCCESS,the same seven bytes,cs] (VMCcom.InterpretaRispostaCPU).
//   - A timed step moves on when its time is over; a step with buttons waits for them. At the
//     end the board leaves state 21 for the state it had before.
using System;

namespace BoardStandIn
{
    partial class Machine
    {
        public int DescalingStep = 0;                   // 1..N while the cycle runs, 0 = not running
        public byte DescalingStateBefore = StateReady;         // the state to go back to at the end
        public DateTime DescalingStepEnd = DateTime.MaxValue; // end of a timed step

        const byte NoButton = 255, NoTime = 0;
        const byte BtnDone = 0, BtnContinue = 1, BtnFinish = 2, BtnRepeat = 3;

        /// <summary>The cycle: message, seconds (0 = waits for a button), button 1, button 2.</summary>
        static readonly byte[][] DescalingSteps =
        {
            new byte[] { 1, NoTime, BtnDone, NoButton },        // 1 put the descaler in the tank, then DONE
            new byte[] { 2, 20, NoButton, NoButton },           // 2 descaler runs through the circuit
            new byte[] { 3, NoTime, BtnContinue, BtnRepeat },   // 3 empty, fill with water; CONTINUE or REPEAT step 2
            new byte[] { 4, 15, NoButton, NoButton },           // 4 rinsing
            new byte[] { 5, NoTime, BtnFinish, NoButton },      // 5 finished, FINISH leaves descaling
        };

        public const byte DescalingState = 21;

        /// <summary>Starts the cycle at step 1 (a running cycle goes on as it is).</summary>
        public string DescalingStart()
        {
            if (DescalingStep != 0) return "descaling already running, step " + DescalingStep;
            DescalingStateBefore = State == DescalingState ? StateReady : State;
            State = DescalingState;
            DescalingEnter(1);
            return "descaling started (state 21), step 1 of " + DescalingSteps.Length;
        }

        void DescalingEnter(int step)
        {
            DescalingStep = step;
            byte seconds = DescalingSteps[step - 1][1];
            DescalingStepEnd = seconds == NoTime ? DateTime.MaxValue : DateTime.Now.AddSeconds(seconds);
            Program.Log("descaling: step " + step + " of " + DescalingSteps.Length);
        }

        /// <summary>Moves a timed step on when its time is over; notices a typed state change.</summary>
        public void DescalingTick()
        {
            if (DescalingStep == 0) return;
            if (State != DescalingState)
            {
                Program.Log("descaling: state changed to " + State + ", cycle abandoned at step " + DescalingStep);
                DescalingStep = 0;
                return;
            }
            if (DateTime.Now >= DescalingStepEnd) DescalingEnter(DescalingStep + 1);
        }

        /// <summary>Button 1 or 2 (X cmd 1 / 2). A button the step does not offer changes nothing.</summary>
        public void DescalingButton(int button)
        {
            if (DescalingStep == 0) return;
            byte b = DescalingSteps[DescalingStep - 1][1 + button];
            Program.Log("descaling: button " + button + (b == NoButton ? " (not offered, ignored)" : ""));
            switch (b)
            {
                case BtnDone:
                case BtnContinue: DescalingEnter(DescalingStep + 1); break;
                case BtnRepeat: DescalingEnter(DescalingStep - 1); break;
                case BtnFinish:
                    DescalingStep = 0;
                    State = DescalingStateBefore;
                    Program.Log("descaling: finished, state " + State);
                    break;
            }
        }

        /// <summary>step, steps, message, seconds BE, button 1, button 2 (all "none" when not running).</summary>
        public byte[] DescalingData()
        {
            if (DescalingStep == 0) return new byte[] { 0, 0, 255, 0xFF, 0xFF, NoButton, NoButton };
            byte[] s = DescalingSteps[DescalingStep - 1];
            int left = s[1] == NoTime ? 0xFFFF : Math.Max(0, (int)Math.Ceiling((DescalingStepEnd - DateTime.Now).TotalSeconds));
            return new byte[] { (byte)DescalingStep, (byte)DescalingSteps.Length, s[0], (byte)(left >> 8), (byte)left, s[2], s[3] };
        }
    }

    partial class CpuBoard
    {
        const byte Success = 1;   // Globals.SUCCESS, byte [3] of the X reply

        /// <summary>Before each R reply: the cycle moves on, and the reply carries its 'S'/3 message.</summary>
        void DescalingBeforeStatus()
        {
            m.DescalingTick();
            if (m.DescalingStep != 0 && m.PendingMessage == null)
            {
                var msg = new byte[9];
                msg[0] = (byte)'S'; msg[1] = 3;
                Array.Copy(m.DescalingData(), 0, msg, 2, 7);
                m.PendingMessage = msg;
            }
        }

        /// <summary>X frame: [3] sub-command 0 (descaling), [4] 0 start, 1 / 2 button.</summary>
        void HandleX(byte[] f)
        {
            if (f.Length < 6 || f[3] != 0)
            {
                Program.Log("COM2: X sub-command " + (f.Length > 3 ? f[3] : -1) + " not handled by the stand-in, answered 'N'");
                Send((byte)'N');
                return;
            }
            m.DescalingTick();
            if (f[4] == 0) Program.Log("descaling (X): " + m.DescalingStart());
            else if (f[4] <= 2) m.DescalingButton(f[4]);
            var b = new byte[9];
            b[0] = (byte)'X'; b[1] = Success;
            Array.Copy(m.DescalingData(), 0, b, 2, 7);
            Send(b);
        }
    }
}
