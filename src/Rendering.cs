/*
 * Feeds frames to a fixed list of devices, with one frame queue and one worker thread per device.
 * The constructor chooses 1D or 2D queues and creates the threads without starting them. Render
 * clones each frame into every device's queue, and StartRendering, or the first Render after it,
 * starts the threads. Each thread polls its queue every MsFrameTime - 5 ms, dequeues one frame,
 * projects it with the device's Projector and sends it through Wrapper.Render. A single Mutex
 * guards the queues and StopRendering. Threads are created once per instance and cannot be
 * restarted, which is why Engine builds a new Rendering whenever the devices change.
 */
using AimoFX.Devices;
using System;
using System.Collections.Generic;
using System.Threading;

namespace AimoFX
{
    internal class Rendering
    {
        /// <summary>
        /// Set by StartRendering and cleared by StopRendering. A worker that finds a frame while
        /// this is false returns and ends.
        /// </summary>
        public bool IsStarted
        {
            get => isStarted;
            set => isStarted = value;
        }

        /// <summary>
        /// Filled once by CreateThreads, one unstarted thread per device.
        /// </summary>
        private Dictionary<Device, Thread> deviceThreads = new Dictionary<Device, Thread>();
        private Dictionary<Device ,PointList> deviceLedPositions = new Dictionary<Device, PointList>();
        /// <summary>
        /// Only the dictionary matching iDims gets entries, so the Render overload must match the
        /// dims given to the constructor, or the queue lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Device, Queue<Color[,]>> deviceFrameQueueDictionary2Dim = new Dictionary<Device, Queue<Color[,]>>();
        private Dictionary<Device, Queue<Color[]>> deviceFrameQueueDictionary1Dim = new Dictionary<Device, Queue<Color[]>>();
        private List<Device> Devices = new List<Device>();
        /// <summary>
        /// Mutex is thread-affine, so each WaitOne is released by the same thread that took it.
        /// </summary>
        private Mutex mut;

        private int iDims;
        private bool isStarted;
        /// <summary>
        /// Render checks the count before enqueuing and uses &lt;=, so a queue can hold up to six
        /// frames: a count of 5 grows to 6, and at 6 the frame is dropped for that device.
        /// </summary>
        private const int _maxQueueCount = 5;

        /// <summary>
        /// dims of 1 or less selects 1D queues and anything above selects 2D, so 0 gives 1 and 3
        /// gives 2. A device listed twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Rendering(List<Device> devices, int dims, bool pseudo )
        {
            if (dims <= 1)
            {
                iDims = 1;
            }
            else
            {
                iDims = 2;
            }
            if (IsStarted)//killing all rendering threads
            {
                StopRendering();
            }

            foreach (Device device in devices)
            {
                //adding all the initialized devices
                Devices.Add(device);
                //we dont add thread creation here because they are recreated every time InitDevices is called anyway
                //we also dont access the dictionaries here because we need to do it in CreateThread
                if (iDims == 1)
                {
                    deviceFrameQueueDictionary1Dim.Add(device, new Queue<Color[]>());
                }
                else if (iDims == 2)
                {
                    deviceFrameQueueDictionary2Dim.Add(device, new Queue<Color[,]>());
                }
            }
            mut = new Mutex();
            CreateThreads(pseudo);
        }

        /// <summary>
        /// isStarted is cleared while mut is held. Threads that were never started are not alive
        /// and are skipped.
        /// </summary>
        public void StopRendering()
        {
            mut.WaitOne();
            isStarted = false;
            foreach (Device dev in Devices)
            {
                // Every thread that has started and not ended is aborted, sleeping or not. mut is
                // held meanwhile, so no thread is aborted while it holds mut.
                if (deviceThreads[dev].IsAlive)
                {
                    deviceThreads[dev].Abort();
                    deviceThreads[dev].Join();
                }
            }
            mut.ReleaseMutex();
        }

        /// <summary>
        /// Starts only threads still in the Unstarted state. A thread that has ended is left as it
        /// is.
        /// </summary>
        public void StartRendering()
        {
            IsStarted = true;
            foreach (Device dev in Devices)
            {
                if (deviceThreads[dev].ThreadState == ThreadState.Unstarted)
                {
                    deviceThreads[dev].Start();
                }
            }
        }

        /// <summary>
        /// The size check and the enqueue take mut separately, and the frame is cloned, so a caller
        /// can reuse its array. A thread is started here only after StartRendering has set
        /// IsStarted.
        /// </summary>
        public void Render(Color[,] frame)
        {
            foreach (Device dev in Devices)
            {
                mut.WaitOne();
                int queueSize = deviceFrameQueueDictionary2Dim[dev].Count;
                mut.ReleaseMutex();
                if (queueSize <= _maxQueueCount)
                {
                    mut.WaitOne();
                    deviceFrameQueueDictionary2Dim[dev].Enqueue((Color[,])frame.Clone());
                    mut.ReleaseMutex();
                    if (IsStarted && deviceThreads[dev].ThreadState == ThreadState.Unstarted)
                    {
                        deviceThreads[dev].Start();
                    }
                }
            }
        }

        public void Render(Color[] frame)
        {
            foreach (Device dev in Devices)
            {
                mut.WaitOne();
                int queueSize = deviceFrameQueueDictionary1Dim[dev].Count;
                mut.ReleaseMutex();
                if (queueSize <= _maxQueueCount)
                {
                    mut.WaitOne();
                    deviceFrameQueueDictionary1Dim[dev].Enqueue((Color[])frame.Clone());
                    mut.ReleaseMutex();
                    if (IsStarted && deviceThreads[dev].ThreadState == ThreadState.Unstarted)
                    {
                        deviceThreads[dev].Start();
                    }
                }
            }
        }

        /// <summary>
        /// private member function to control the specific devices and fill them with individual threads
        /// </summary>
        /// <param name="pseudo"> passed on to the render threads </param>
        private void CreateThreads(bool pseudo=false)
        {
            if (deviceThreads.Count > 0)
                return;
            foreach (Device dev in Devices)
            {
                if (iDims == 1)
                    deviceThreads.Add(dev, new Thread(() => DeviceRenderThread1Dim(dev, pseudo)));
                else if (iDims == 2)
                    deviceThreads.Add(dev, new Thread(() => DeviceRenderThread2Dim(dev, pseudo)));
            }
        }

        /// <summary>
        /// Loops while its own thread reports Running and renders at most one frame per poll, about
        /// one every 28 ms at the default frame time. Exceptions from projection or the wrapper are
        /// printed and the loop goes on, and a false result from Wrapper.Render is reported.
        /// </summary>
        private void DeviceRenderThread2Dim(Device device, bool pseudo = false)
        {
            Console.WriteLine("DeviceRenderThread2Dim");
            while (deviceThreads[device].ThreadState == ThreadState.Running)
            {
                Thread.Sleep((int)Engine.MsFrameTime - 5);
                mut.WaitOne();
                int queueSize = deviceFrameQueueDictionary2Dim[device].Count;
                mut.ReleaseMutex();
                if (queueSize >= 1)//at least one frame was rendered
                {
                    if (IsStarted)
                    {
                        mut.WaitOne();
                        Color[,] frame = deviceFrameQueueDictionary2Dim[device].Dequeue();
                        mut.ReleaseMutex();
                        try
                        {
                            byte[] br;
                            byte[] rendRes = device.Projector.ProjectToRenderArray(frame, out br, pseudo);
                            if (!device.Wrapper.Render(rendRes, br, null, pseudo))
                                Console.WriteLine("Wrapper render for {0} failed", device.Name);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same loop as the 2D worker for one-dimensional frames, except that the wrapper's return
        /// value is ignored.
        /// </summary>
        private void DeviceRenderThread1Dim(Device device, bool pseudo = false)
        {
            while (deviceThreads[device].ThreadState == ThreadState.Running)
            {
                Thread.Sleep((int)Engine.MsFrameTime - 5);
                mut.WaitOne();
                int queueSize = deviceFrameQueueDictionary1Dim[device].Count;
                mut.ReleaseMutex();
                if (queueSize >= 1)//at least one frame was rendered
                {
                    if (IsStarted)
                    {
                        mut.WaitOne();
                        Color[] frame = deviceFrameQueueDictionary1Dim[device].Dequeue();
                        mut.ReleaseMutex();
                        try
                        {
                            byte[] br;
                            byte[] rendRes = device.Projector.ProjectToRenderArray(frame, out br, pseudo);
                            device.Wrapper.Render(rendRes, br, null, pseudo);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
    }
}
