' Declares a base class whose overridable Describe ignores its depth and returns a fixed text;
' Derived and Form1 inherit it, and Form1 adds integer addition.
Imports System

Namespace Demo
    Public Class Base
        ''' <summary>Describes the item.</summary>
        Public Overridable Function Describe(depth As Integer) As String
            Return "base"
        End Function
    End Class

    Public Class Derived
        Inherits Base
        Overrides 
    End Class

    Public Class Form1
        Inherits Base

        '''
        Public Function Add(a As Integer, b As Integer) As Integer
            ' Visual Basic checks integer overflow unless those checks are turned off, so a sum
            ' beyond the Integer range throws OverflowException.
            Return a + b
        End Function

        Sub Members(s As String)
            s.
        End Sub

        Sub Parameters()
            Math.Max(1, 
        End Sub

        Sub Other(s As String)
            ' s.
            s = Describe(s.Length)
            Whi
            If s Is Nothing Then
        End Sub
    End Class
End Namespace
