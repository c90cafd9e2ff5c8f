/*
 * Adder keeps a running sum; Add(2) then Add(3) return 2, 5.
 */
namespace Calculator
{
    public class Adder
    {
        int m_Total;

        public int Add(int value)
        {
            int total = m_Total + value;
            m_Total = total;
            return total;
        }
    }
}
