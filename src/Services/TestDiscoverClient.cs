using BravoLin.Models;
using System;
using System.Threading.Tasks;

namespace BravoLin.Services
{
    // This class mocks up responses to discovery packets for the purpose of testing the UI & necessary associated code

    public class TestDiscoverClient : DiscoverClientBase
    {
        /// <summary>
        /// Set by a poll and cleared once one batch is generated, so each poll yields at most one
        /// batch.
        /// </summary>
        private Boolean generateTestResponses = false;
        
      
        public override void Activate()
        {
            // The generator loop never returns, so it keeps a thread-pool thread busy for the life
            // of the client.
            Activate(() => Task.Factory.StartNew(ResponseGeneratorTaskFunction));
        }

        public override void SendDiscoveryPollMessage()
        {
            generateTestResponses = true;
        }

        private void ResponseGeneratorTaskFunction()
        {
            // Each example device gets a random MAC and IP, so the five devices usually differ
            // from one another.
            UInt32 devicesToGenerate = 5;

            while (true)
            {
                try
                {
                    while (generateTestResponses == false)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }

                    for (UInt32 deviceIndex = 0; deviceIndex < devicesToGenerate; ++deviceIndex)
                    {
                        FireDeviceResponseReceivedEvent(StandardDevice.GetExampleInstance());
                    }

                    // A poll that arrives while a batch is being generated is absorbed into that
                    // batch.
                    generateTestResponses = false;
                }
                catch (System.Threading.ThreadAbortException) 
                {  
                }
                catch (Exception)
                {
                    // The batch is dropped, so a failing subscriber doesn't repeat it endlessly.
                    generateTestResponses = false;
                }
            }
        }
    }
}
