using System;
using System.Data;
using System.Reflection;

namespace DralaRex.BCom
{
    // Typed DataSet for table tradeinfo_bcom: one column for each c_* property of the row.
    public class NewFormatDataSet : DataSet
    {
        public class TradeInfo_bComDataTable : DataTable
        {
            public TradeInfo_bComDataTable()
                : base("tradeinfo_bcom")
            {
                // DeclaredOnly keeps DataRow's own public properties out of the columns. Each
                // column takes the name and type of a row property, which the getters rely on:
                // they index by that name and unbox to exactly that type.
                foreach (PropertyInfo property in typeof(TradeInfo_bComRow).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // A new row holds DBNull in every column, so reading a property before setting
                    // it throws InvalidCastException.
                    this.Columns.Add(property.Name, property.PropertyType);
                }
            }

            public TradeInfo_bComRow NewTradeInfo_bComRow()
            {
                // The cast holds only because NewRowFromBuilder below builds a TradeInfo_bComRow.
                return (TradeInfo_bComRow)this.NewRow();
            }

            public void AddTradeInfo_bComRow(TradeInfo_bComRow row)
            {
                // Throws if the row was already added or belongs to another table.
                this.Rows.Add(row);
            }

            /// <summary>
            /// Must name the same class that NewRowFromBuilder creates.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TradeInfo_bComRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TradeInfo_bComRow(builder);
            }
        }

        public class TradeInfo_bComRow : DataRow
        {
            /// <summary>
            /// Rows come from NewTradeInfo_bComRow; the builder ties each row to its table.
            /// </summary>
            internal TradeInfo_bComRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string c_flow_no { get { return (string)this["c_flow_no"]; } set { this["c_flow_no"] = value; } }
            public DateTime c_date_time { get { return (DateTime)this["c_date_time"]; } set { this["c_date_time"] = value; } }
            public int c_store_no { get { return (int)this["c_store_no"]; } set { this["c_store_no"] = value; } }
            public int c_scale_no_OnPC { get { return (int)this["c_scale_no_OnPC"]; } set { this["c_scale_no_OnPC"] = value; } }
            public int c_scale_no_OnScale { get { return (int)this["c_scale_no_OnScale"]; } set { this["c_scale_no_OnScale"] = value; } }
            public int c_plu_no { get { return (int)this["c_plu_no"]; } set { this["c_plu_no"] = value; } }
            public string c_article_name { get { return (string)this["c_article_name"]; } set { this["c_article_name"] = value; } }
            public string c_article_no { get { return (string)this["c_article_no"]; } set { this["c_article_no"] = value; } }
            public int c_weight { get { return (int)this["c_weight"]; } set { this["c_weight"] = value; } }
            public int c_quantity { get { return (int)this["c_quantity"]; } set { this["c_quantity"] = value; } }
            public int c_plu_type { get { return (int)this["c_plu_type"]; } set { this["c_plu_type"] = value; } }
            public double c_unit_price { get { return (double)this["c_unit_price"]; } set { this["c_unit_price"] = value; } }
            public double c_old_price { get { return (double)this["c_old_price"]; } set { this["c_old_price"] = value; } }
            public double c_total_price { get { return (double)this["c_total_price"]; } set { this["c_total_price"] = value; } }
            public int c_operator_no { get { return (int)this["c_operator_no"]; } set { this["c_operator_no"] = value; } }
            public int c_sell_type { get { return (int)this["c_sell_type"]; } set { this["c_sell_type"] = value; } }
            public int c_paper_type { get { return (int)this["c_paper_type"]; } set { this["c_paper_type"] = value; } }
            public int c_flag { get { return (int)this["c_flag"]; } set { this["c_flag"] = value; } }
        }
    }
}
