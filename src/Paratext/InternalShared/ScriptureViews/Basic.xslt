<?xml version="1.0" encoding="utf-8"?>
<!-- The Basic view (read-only; UsfmToHtml's): the Standard view's HTML without figures and milestones, with flat notes. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="view:Standard.xslt"/>
	<xsl:variable name="showFigures" select="false()"/>
	<xsl:variable name="showMilestones" select="false()"/>
	<xsl:variable name="flatNotes" select="true()"/>
</xsl:stylesheet>
