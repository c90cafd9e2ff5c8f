namespace Calculator
{
    partial class Form1
    {
    }
}
