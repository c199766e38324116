namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Block of free time with given duration
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class FreeTimeBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FreeTimeBlock"/> class.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="label">The label.</param>
        public FreeTimeBlock(Guid id, int duration, string label)
        {
            this.ID = id;
            this.Duration = duration;
            this.Label = label;
        }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        [DataMember]
        public int Duration { get; set; }

        /// <summary>
        /// Gets the Identifier.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// Gets the default hardcoded FreeTimeBlocks.
        /// </summary>
        /// <returns></returns>
        public static FreeTimeBlock[] GenerateFreeTimeBlocks()
        {
            Dictionary<string, string> freeTimeBlocks = new Dictionary<string, string>();

            freeTimeBlocks.Add("56e20402-ecc8-468d-beba-4477c7bf6881", "5   ; 5 minut");
            freeTimeBlocks.Add("fdec0f59-ce02-4861-af5b-0399effa0daf", "10  ; 10 minut");
            freeTimeBlocks.Add("bee51216-a1d3-47cf-b77c-31ed14c4f079", "15  ; 15 minut");
            freeTimeBlocks.Add("d7d51657-ddf4-4f9e-9799-2cdc0742f7db", "20  ; 20 minut");
            freeTimeBlocks.Add("6b8c8133-3e8d-4882-bdfd-78959fa335bf", "30  ; 30 minut");
            freeTimeBlocks.Add("a0a523b1-547d-4f03-8089-88244920fe61", "40  ; 40 minut");
            freeTimeBlocks.Add("bac294ea-db74-4883-84a2-cf37f0c2dbbb", "45  ; 45 minut");
            freeTimeBlocks.Add("a25e29a7-0e65-4863-aed3-e985ff182cb0", "50  ; 50 minut");
            freeTimeBlocks.Add("9ebda9ab-4a6a-47db-a1d0-ffcd86e08ee1", "60  ; 1 hodina");
            freeTimeBlocks.Add("5280c511-abc8-4b5d-8fa1-c1a0e9877de6", "90  ; 1,5 hodin");
            freeTimeBlocks.Add("afc4ef43-7f23-49b2-9a9d-a62d03762b59", "120 ; 2 hodiny");
            freeTimeBlocks.Add("88d8a2bb-fed4-4c7f-a6c2-b70cd36ec31e", "150 ; 2,5 hodin");
            freeTimeBlocks.Add("9e7c2058-c8c4-4d54-8fe2-16a47f502cfb", "180 ; 3 hodiny");

            List<FreeTimeBlock> gfbList = new List<FreeTimeBlock>();

            foreach (KeyValuePair<string, string> keyValPair in freeTimeBlocks)
            {
                string[] valueSplit = keyValPair.Value.Split(';');
                FreeTimeBlock gfb = new FreeTimeBlock(new Guid(keyValPair.Key), int.Parse(valueSplit[0].Trim()), valueSplit[1].Trim());
                gfbList.Add(gfb);
            }

            return gfbList.ToArray();
        }
    }
}
