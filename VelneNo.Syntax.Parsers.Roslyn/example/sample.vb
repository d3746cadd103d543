' Declares a shape whose area is its size times 1.5, and a program that labels a new shape's area.
Imports System

Namespace Demo
    #Region "Shapes"
    ''' <summary>A shape with an area.</summary>
    Public Class Shape
        Public Size As Integer = 42

        #Region "Inner"
        Public Overridable Function Area() As Double
            ' Size is widened to Double before the product, so with the default Size of 42 Area
            ' returns 63.0.
            Return Size * 1.5 ' half again
        End Function
        #End Region
    End Class
    #End Region

    Module Program
        Sub Main()
            Dim shape As New Shape()
            Dim s As String = "area: " & shape.Area()
            Console.WriteLine(s
        End Sub
    End Module
End Namespace
