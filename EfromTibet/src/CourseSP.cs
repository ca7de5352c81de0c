using System;
using Microsoft.Xna.Framework;

namespace EfromTibet
{
    /// <summary>
    /// This is a data structure that stores static prosceedonic actors.
    /// </summary>
    public class CourseSP
    {
        // Private Constants
        protected const int DEF_PARTITION_SIZE = 5000;
        /// <summary>
        /// Partitions start with room for 500 actors and grow by 500 each time one fills.
        /// </summary>
        protected const int INITIAL_PARTITION_CAPACITY = 500;

        // Attributes to be accessed by others
        protected int m_numPartitions;
        /// <summary>
        /// Each partition covers 5000 units of Z; Z 12000 lies in partition 2.
        /// </summary>
        protected int m_partitionSize;

        // Attributes to be accessed internally only
        protected StaticActor[][] m_partitionObjects;
        /// <summary>
        /// Actor count per partition; -1 marks a partition whose array is not yet created.
        /// </summary>
        protected int[] m_numUsed;
        protected int m_currentIteratorPartition;
        /// <summary>
        /// Only one iteration can run at a time, since begin and next share this position.
        /// </summary>
        protected int m_currentIteratorPosition;

        /// <summary>
        /// Gets the number of partitions in this data structure
        /// </summary>
        public int numPartitions
        {
            get { return m_numPartitions; } // end get
        } // end numPartitions

        /// <summary>
        /// Gets the size for each partition
        /// </summary>
        public int partitionSize
        {
            get { return m_partitionSize; } // end get
        } // end partitionSize

        /// <summary>
        /// Constructor for this data structure
        /// </summary>
        public CourseSP()
        {
        } // end constructor

        /// <summary>
        /// Initializes this data structure.
        /// This must be called first before using
        /// </summary>
        /// <param name="maxPos">The maximum position in your game</param>
        /// <returns>True if there were no errors</returns>
        public bool initialize(int maxPos)
        {
            m_partitionSize = DEF_PARTITION_SIZE;
            // Rounds up so the last partial range gets a partition; maxPos 12000 gives 3
            // partitions.
            m_numPartitions = (int)Math.Ceiling(maxPos / (double)m_partitionSize);
            m_partitionObjects = new StaticActor[m_numPartitions][];
            m_numUsed = new int[m_numPartitions];

            for (int a = 0; a < m_numUsed.Length; a++)
            {
                // -1 means never filled, kept apart from 0, which means created but empty.
                m_numUsed[a] = -1;
            } // end for

            m_currentIteratorPartition = -1;
            m_currentIteratorPosition = -1;

            return true;
        } // end initialize

        /// <summary>
        /// Sorts each item in the structure with the greatest z value to the least z value.
        /// </summary>
        public void sortFarthestToNearest()
        {
            for (int a = 0; a < m_numPartitions; a++)
            {
                this.sortFarthestToNearest(a);
            } // end for
        } // end sortFarthestToNearest

        /// <summary>
        /// Sorts the partition at the first argument with the greatest z value to the least z value.
        /// </summary>
        /// <param name="partitionID">The partition to sort</param>
        public void sortFarthestToNearest(int partitionID)
        {
            if (partitionID < 0 || partitionID >= m_numPartitions)
            {
                return;
            } // end if out of bounds

            // Get the current array of the spot
            StaticActor[] arr = m_partitionObjects[partitionID];
            // An untouched partition has count -1, so sort is called with last -2 and does
            // nothing.
            int length = m_numUsed[partitionID];

            // Sort
            this.sort(arr, length);

        } // end sortFarthestToNearest

        /// <summary>
        /// Adds the object that is currently located in the StaticActor to this data structure.
        /// </summary>
        /// <param name="ca">The object to add.</param>
        /// <returns>True on success</returns>
        public bool add(StaticActor ca)
        {
            // Z at or past the top partition gives -1 and the actor is not added.
            int spot = this.getPartitionLocatedIn(ca);

            if (spot < 0)
            {
                return false;
            } // end if it is out of range

            StaticActor[] arr = m_partitionObjects[spot];
            int capacity;

            // If the array was not yet initialized, initialize it
            if (arr == null)
            {
                arr = new StaticActor[INITIAL_PARTITION_CAPACITY];
                m_partitionObjects[spot] = arr;
                m_numUsed[spot] = 0;
            } // end if the array was not initialized

            // Holds the count of used slots, which is also the index of the next free one.
            capacity = m_numUsed[spot];

            // If the array is full, increase it by INITIAL_PARTITION_CAPACITY
            if (capacity >= arr.Length)
            {
                // Grows the array by a fixed 500 slots; existing entries are copied in order.
                int newSize = arr.Length + INITIAL_PARTITION_CAPACITY;

                arr = new StaticActor[newSize];

                // Copy values from old array
                for (int a = 0; a < m_numUsed[spot]; a++)
                {
                    arr[a] = m_partitionObjects[spot][a];
                } // end for

                m_partitionObjects[spot] = arr;
            } // end if capacity needs to be increased

            // Add the object and increase number of items in the list
            arr[capacity] = ca;
            m_numUsed[spot] ++;

            return true;
        } // end add

        /// <summary>
        /// An iterator for the data structure.
        /// With this method, the iterator will only go through the partition specified!
        /// </summary>
        /// <param name="partitionID">The partition to iterate over</param>
        /// <returns>The first actor in the data structure</returns>
        public StaticActor begin(int partitionID)
        {
            if (partitionID < m_numPartitions && partitionID >= 0)
            {
                // Both an untouched partition (-1) and an empty one (0) return null here.
                if (m_numUsed[partitionID] > 0)
                {
                    m_currentIteratorPartition = partitionID;
                    m_currentIteratorPosition = 0;
                    return m_partitionObjects[partitionID][0];
                } // end if there was some actor in the first position

                return null;
            } // end if in range

            return null;
        } // end begin

        /// <summary>
        /// The next item in the data structure.
        /// </summary>
        /// <returns>The next Actor</returns>
        public StaticActor next()
        {
            if (m_currentIteratorPartition < 0)
            {
                return null;
            } // end if currentIteratorPartition was not set

            m_currentIteratorPosition ++;

            // After the last item the iterator resets, so further next calls return null until
            // begin is called again.
            if (m_currentIteratorPosition < m_numUsed[m_currentIteratorPartition])
            {
                return m_partitionObjects[m_currentIteratorPartition][m_currentIteratorPosition];
            } // end if there was some object with the new key

            m_currentIteratorPosition = -1;
            m_currentIteratorPartition = -1;

            return null;
        } // end next

        /// <summary>
        /// Returns the partition number that this position is located in
        /// </summary>
        /// <param name="pos">The position in 1-Dimension</param>
        /// <returns>-1 on error</returns>
        public int getPartitionLocatedIn(int pos)
        {
            // Integer division truncates; Z 4999 is in partition 0 and Z 5000 in partition 1.
            int spot = pos / m_partitionSize;

            // Only the upper bound is checked; a negative Z between -4999 and -1 truncates to 0
            // and is treated as partition 0.
            if (spot >= m_numPartitions)
            {
                return -1;
            } // end if ceiling was exceeded

            return spot;
        } // end getPartitionLocatedIn

        /// <summary>
        /// Returns the partition number that this vector is located in.
        /// It should be truncated to int, for that is what is done internally anyway.
        /// Only the Z variable is used in this operation.
        /// </summary>
        /// <param name="pos">Vector3 to use the z parameter of</param>
        /// <returns></returns>
        public int getPartitionLocatedIn(Vector3 pos)
        {
            return this.getPartitionLocatedIn((int)pos.Z);
        } // end GetPartitionLocatedIn

        /// <summary>
        /// Returns the partition that an object with the current position is in.
        /// </summary>
        /// <param name="a">The actor to use the position of</param>
        /// <returns>The partition number the actor is currently located in</returns>
        public int getPartitionLocatedIn(Actor a)
        {
            return this.getPartitionLocatedIn((int)a.pos.Z);
        } // end getPartitionLocatedIn

        /// <summary>
        /// Given an array of StaticActors, sorts them with the greatest z values to least z values
        /// </summary>
        /// <param name="arr">Array to sort</param>
        /// <param name="length">The length of the array</param>
        protected void sort(StaticActor[] arr, int length)
        {
            // Do a quick sort
            this.Quick_Sort_Main(arr, 0, length-1);
        }

        /// <summary>
        /// Recursive quicksort over indexes first to last inclusive; a range of one or none is
        /// already sorted.
        /// </summary>
        protected void Quick_Sort_Main(StaticActor[] values, int first, int last)
        {
            if (first < last)
            {
                int sp = 0;
                this.split(values, first, last, ref sp);
                this.Quick_Sort_Main(values, first, sp - 1);
                this.Quick_Sort_Main(values, sp + 1, last);
            }
        } // end Quick_Sort_Main

        protected void split(StaticActor[] values, int first, int last, ref int splitPoint)
        {
            StaticActor pivotValue, holder;
            int saveFirst;

            // Setup variables
            pivotValue = values[first];
            saveFirst = first;
            // The first element is the pivot; the scan starts after it and it is swapped into
            // place at the end.
            first = first + 1;

            // Do sort
            do
            {
                bool notFinished = true;

                while (notFinished)
                {
                    // Get value at first index
                    if (this.isHigherThan(values[first], pivotValue))
                    {
                        notFinished = false;
                    }
                    else
                    {
                        first++;
                        // Stops once the left scan passes last, so values[first] is never read out
                        // of range.
                        notFinished = (first <= last);
                    } // end else
                } // end while-loop for first

                notFinished = (first <= last);

                while (notFinished)
                {
                    if (this.isHigherThan(values[last], pivotValue))
                    {
                        last--;
                        notFinished = (first <= last);
                    }
                    else
                    {
                        notFinished = false;
                    } // end else
                } // end while-loop for last

                // Swaps an out-of-place pair from each side, then narrows both scans.
                if (first < last)
                {
                    // Swap values
                    holder = values[first];
                    values[first] = values[last];
                    values[last] = holder;

                    // Adjust
                    first++;
                    last--;
                } // end if-swap
            } while (first <= last); // end do-end condition

            // last now points at the pivot's final slot, and everything left of it has Z at least
            // the pivot's.
            splitPoint = last;

            // Swap pivot value
            holder = values[saveFirst];
            values[saveFirst] = values[splitPoint];
            values[splitPoint] = holder;
        } // end split

        /// <summary>
        /// Returns true if item1 is higher than item2 and false otherwise
        /// </summary>
        /// <param name="item1">Item to check is the highest</param>
        /// <param name="item2">Item to check with</param>
        /// <returns></returns>
        protected bool isHigherThan (StaticActor item1, StaticActor item2)
        {
            // Returns true for a smaller Z, so the sort puts the greatest Z first, farthest to
            // nearest.
            if (item1.pos.Z < item2.pos.Z)
            {
                return true;
            }
            return false;
        } // end isHigherThan
    }
}
