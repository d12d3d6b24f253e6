/*
 * Builds a quest from its row in the tab-separated quest database, reading the text, required item
 * and count, done and repeat flags, and reward fields from fixed column positions.
 */
namespace StarCross {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Globalization;
    using System.IO;
    using TEA;

    public class Quest : Sprite {
        public String name;
        public String itemRequired;
        public int numRequired;
        public String description;
        public bool isDone = false;
        public bool repeatable;
        public String rewardEquip;
        public String rewardItem;
        public int rewardQuantity;

        public Quest(String handle) {
            StreamReader reader = new StreamReader("Database/Quest.txt");
            String[] parts = reader.ReadLine().Split('\t');
            // The first row whose first column equals the handle wins; an absent handle runs past
            // the end, where ReadLine returns null and Split throws.
            while (parts[0] != handle) {
                parts = reader.ReadLine().Split('\t');
            }
            this.name = parts[0];
            this.description = parts[1];
            this.itemRequired = parts[2];
            this.numRequired = int.Parse(parts[3], CultureInfo.InvariantCulture);
            this.isDone = Boolean.Parse(parts[4]);
            this.repeatable = Boolean.Parse(parts[5]);
            // Column 6 feeds rewardItem and column 7 rewardEquip, the reverse of their declaration
            // order.
            this.rewardItem = parts[6];
            this.rewardEquip = parts[7];
            this.rewardQuantity = int.Parse(parts[8], CultureInfo.InvariantCulture);
            reader.Close();
        }
    }
}
